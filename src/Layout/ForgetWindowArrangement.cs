using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>Forgets a tool window's arrangement, so it opens as it was declared again.</summary>
/// <remarks>A feature for the explorer's surface, not for the framework's count around it.</remarks>
[NotCountedAsFeature]
public sealed record ForgetWindowArrangement(string Scope) : ICommand;

/// <summary>Handles <see cref="ForgetWindowArrangement"/> by dropping the scope for good.</summary>
internal sealed class ForgetWindowArrangementHandler(IWindowArrangementStore store)
    : ICommandHandler<ForgetWindowArrangement>
{
    /// <summary>Handles <see cref="ForgetWindowArrangement"/> by dropping the scope's arrangement.</summary>
    public async Task HandleAsync(ForgetWindowArrangement command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        // A null scope is reported against the command, since that is the argument the caller
        // passed.
        ArgumentNullException.ThrowIfNull(command.Scope, nameof(command));
        // The removal goes through the store's update, which keeps whatever set the change
        // returns.
        await store.UpdateAsync(kept => kept.Without(command.Scope), cancellationToken).ConfigureAwait(false);
    }
}
