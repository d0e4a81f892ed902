using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Lifetime;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Windows;

/// <summary>
/// Asks to close the window of the operation, or the app when the operation
/// has no window of its own.
/// </summary>
public sealed record RequestDesktopWindowClose : ICommand<bool>;

internal sealed class RequestDesktopWindowCloseHandler
    : ICommandHandler<RequestDesktopWindowClose, bool>
{
    private readonly IServiceProvider _services;

    public RequestDesktopWindowCloseHandler(IServiceProvider services)
    {
        _services = services;
    }

    public async Task<bool> HandleAsync(
        RequestDesktopWindowClose command,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        // The window of the operation when one is known; the app's
        // lifetime when none is.
        if (_services.GetService<DesktopWindowScope>() is { Window: { } window })
        {
            return await window.RequestCloseAsync(cancellationToken).ConfigureAwait(false);
        }

        // With neither a window nor a lifetime there is nothing to close, so this throws rather
        // than answering false.
        var lifetime = (IDesktopLifetime?)_services.GetService(typeof(IDesktopLifetime))
            ?? throw new InvalidOperationException(
                "The host composes no life of the app to close.");

        return await lifetime.RequestCloseAsync(cancellationToken).ConfigureAwait(false);
    }
}
