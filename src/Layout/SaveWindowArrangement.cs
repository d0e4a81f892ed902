using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>Keeps what a tool window opens as, from the next time it opens on.</summary>
/// <remarks>A feature for the explorer's surface, not for the framework's count around it.</remarks>
[NotCountedAsFeature]
public sealed record SaveWindowArrangement(string Scope, WindowArrangement Arrangement) : ICommand;

/// <summary>Handles <see cref="SaveWindowArrangement"/> by keeping the arrangement for the scope.</summary>
internal sealed class SaveWindowArrangementHandler(IWindowArrangementStore store)
    : ICommandHandler<SaveWindowArrangement>
{
    /// <summary>Handles <see cref="SaveWindowArrangement"/> by keeping the arrangement for the scope.</summary>
    public async Task HandleAsync(SaveWindowArrangement command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        ArgumentNullException.ThrowIfNull(command.Scope, nameof(command));
        // Both fields are checked here, so a null is reported against the command rather than
        // deeper in the store.
        ArgumentNullException.ThrowIfNull(command.Arrangement, nameof(command));
        // SaveAsync has a default body on the interface; a store may override it, and this call
        // then uses that override instead.
        await store.SaveAsync(command.Scope, command.Arrangement, cancellationToken).ConfigureAwait(false);
    }
}
