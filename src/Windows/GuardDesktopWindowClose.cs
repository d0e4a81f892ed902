/*
 * Turns a GuardDesktopWindowClose command into a close guard on the injected window: the handler
 * rejects a null command or delegate, throws when cancellation is already requested, and returns
 * the disposable from AddCloseGuard as a completed task.
 */
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Lifetime;

namespace Jalronor.Sdk.Desktop.Windows;

/// <summary>
/// Puts a condition on closing the window of the operation through to it.
/// </summary>
public sealed record GuardDesktopWindowClose(
    Func<DesktopEnding, CancellationToken, Task<bool>> CanClose) : ICommand<IDisposable>;

internal sealed class GuardDesktopWindowCloseHandler
    : ICommandHandler<GuardDesktopWindowClose, IDisposable>
{
    private readonly IDesktopWindow _window;

    public GuardDesktopWindowCloseHandler(IDesktopWindow window)
    {
        _window = window;
    }

    public Task<IDisposable> HandleAsync(
        GuardDesktopWindowClose command,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        ArgumentNullException.ThrowIfNull(command.CanClose);
        cancellationToken.ThrowIfCancellationRequested();

        // Nothing here keeps the returned guard; disposing it is left to the caller.
        return Task.FromResult(_window.AddCloseGuard(command.CanClose));
    }
}
