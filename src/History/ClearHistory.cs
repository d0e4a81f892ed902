using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.History;

/// <summary>The command that empties a scope of a history, its attachments with it</summary>
/// <param name="History">The name of the history</param>
/// <param name="Scope">The scope emptied</param>
public sealed record ClearHistory(string History, string Scope) : ICommand;

/// <summary>Handles <see cref="ClearHistory"/></summary>
internal sealed class ClearHistoryHandler(HistoryByName histories) : ICommandHandler<ClearHistory>
{
    public async Task HandleAsync(ClearHistory command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        await histories.Of(command.History).ClearAsync(command.Scope, cancellationToken).ConfigureAwait(false);
    }
}
