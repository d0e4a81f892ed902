/*
 * Turns a save command into a PickedFileSaved outcome: the offered name is settled first, then the
 * dialog picks and writes, and its result or failure becomes Saved, Cancelled or Refused. A cancel
 * of the caller's own token is the one failure that propagates.
 */
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Files;

/// <summary>
/// Offers a file to the person under a name, then writes the file they
/// pick.
/// </summary>
internal sealed class SaveToPickedFileHandler
    : ICommandHandler<SaveToPickedFile, PickedFileSaved>
{
    private readonly IFileDialogs dialogs;

    public SaveToPickedFileHandler(IFileDialogs dialogs) => this.dialogs = dialogs;

    public async Task<PickedFileSaved> HandleAsync(
        SaveToPickedFile command,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        ArgumentException.ThrowIfNullOrWhiteSpace(command.SuggestedName);
        ArgumentNullException.ThrowIfNull(command.Kind);
        ArgumentNullException.ThrowIfNull(command.Write);
        cancellationToken.ThrowIfCancellationRequested();

        // Where the kind does not cover the name, its first extension is appended: "report", with
        // a first extension of ".csv", is offered as "report.csv".
        var name = command.Kind.Covers(command.SuggestedName)
            ? command.SuggestedName
            : command.SuggestedName + command.Kind.Extensions[0];

        try
        {
            var path = await dialogs.SaveAsync(name, command.Write, cancellationToken)
                .ConfigureAwait(false);

            // A null path is reported as Cancelled, without a Path.
            return path is not null
                ? new PickedFileSaved
                {
                    Outcome = PickedFileSavedOutcome.Saved,
                    Name = name,
                    Path = path,
                }
                : new PickedFileSaved
                {
                    Outcome = PickedFileSavedOutcome.Cancelled,
                    Name = name,
                };
        }
        catch (Exception exception)
            when (exception is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            // Any other exception, including a cancellation the caller's token did not request, is
            // returned as Refused instead of thrown.
            return new PickedFileSaved
            {
                Outcome = PickedFileSavedOutcome.Refused,
                Name = name,
                Failure = FileSavingFailure.Of(exception),
            };
        }
    }
}
