using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Confirmations;

/// <summary>Reads the confirmations the person may skip, and which are skipped.</summary>
public sealed record GetConfirmations : IQuery<DesktopConfirmationChoices>;

/// <summary>Asks that the confirmation of <paramref name="Key"/> not be asked again.</summary>
public sealed record SkipConfirmation(string Key) : ICommand;

/// <summary>Asks that the confirmation of <paramref name="Key"/> be asked again.</summary>
public sealed record AskConfirmationAgain(string Key) : ICommand;

/// <summary>Answers the confirmations; when the app declared none, there is none to answer and nothing to change.</summary>
internal sealed class ConfirmationsHandler(DesktopConfirmations? confirmations)
    : IQueryHandler<GetConfirmations, DesktopConfirmationChoices>,
      ICommandHandler<SkipConfirmation>,
      ICommandHandler<AskConfirmationAgain>
{
    /// <inheritdoc />
    public Task<DesktopConfirmationChoices> HandleAsync(GetConfirmations query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        return confirmations?.ChoicesAsync(cancellationToken) ?? Task.FromResult(DesktopConfirmationChoices.None);
    }

    /// <inheritdoc />
    public Task HandleAsync(SkipConfirmation command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        return confirmations?.KeepAsync(command.Key, true, cancellationToken) ?? Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task HandleAsync(AskConfirmationAgain command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        return confirmations?.KeepAsync(command.Key, false, cancellationToken) ?? Task.CompletedTask;
    }
}
