/*
 * Passes the keep and forget commands to the one store it was built with: keeping runs
 * synchronously and returns a completed task, while forgetting returns the store's own task.
 */
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Welcome;

/// <summary>
/// Handles the commands that keep or forget the last welcome, against exactly one store.
/// </summary>
internal sealed class LastWelcomeHandler(LastWelcomeStore store)
    : ICommandHandler<KeepLastWelcome>, ICommandHandler<ForgetLastWelcome>
{
    /// <inheritdoc/>
    public Task HandleAsync(KeepLastWelcome command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        // These exceptions name the command rather than its property, since the command is the
        // caller's argument.
        ArgumentNullException.ThrowIfNull(command.Html, nameof(command));
        ArgumentNullException.ThrowIfNull(command.RootClasses, nameof(command));
        store?.Keep(command.Html, command.RootClasses);
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task HandleAsync(ForgetLastWelcome command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        // With a null store the ?? yields a completed task, so callers always get one to await.
        return store?.ForgetAsync(cancellationToken) ?? Task.CompletedTask;
    }
}
