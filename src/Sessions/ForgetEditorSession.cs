/*
 * A command naming a scope, and its handler, which checks that the command and its scope are
 * present and then passes that scope on to the forgetting store, finishing when the store does.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Sessions;

/// <summary>
/// Drops whatever is kept for a scope.
/// </summary>
[NotCountedAsFeature]
public sealed record ForgetEditorSession(string Scope) : ICommand;

internal sealed class ForgetEditorSessionHandler : ICommandHandler<ForgetEditorSession>
{
    IEditorSessionForgetting store;

    public ForgetEditorSessionHandler(IEditorSessionForgetting store) => this.store = store;

    public async Task HandleAsync(ForgetEditorSession command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        // The positional Scope can still be null at runtime, so it is checked too; the exception
        // reports the command parameter, since the scope is part of it.
        ArgumentNullException.ThrowIfNull(command.Scope, nameof(command));

        await this.store.ForgetAsync(command.Scope, cancellationToken).ConfigureAwait(false);
    }
}
