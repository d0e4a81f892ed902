using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.History;

/// <summary>The command that drops the notice that a damaged file of a scope was set aside</summary>
/// <param name="History">The name of the history</param>
/// <param name="Scope">The scope whose notice is dropped</param>
public sealed record DismissHistorySetAside(string History, string Scope) : ICommand;

/// <summary>Handles <see cref="DismissHistorySetAside"/></summary>
internal sealed class DismissHistorySetAsideHandler(HistoryByName histories) : ICommandHandler<DismissHistorySetAside>
{
    public Task HandleAsync(DismissHistorySetAside command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        histories.Of(command.History).DismissSetAside(command.Scope);
        return Task.CompletedTask;
    }
}
