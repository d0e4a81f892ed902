using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>Whether the app can relaunch.</summary>
public sealed record GetDesktopRelaunch : IQuery<bool>;

/// <summary>
/// Closes and relaunches the app through what the scope that resolved it composes: its <see cref="IDesktopLifetime"/>,
/// and its <see cref="IDesktopRelaunch"/>, without which there is no relaunch.
/// </summary>
internal sealed class DesktopLifetimeHandler(IServiceProvider services) :
    ICommandHandler<RequestDesktopClose, bool>,
    ICommandHandler<RequestDesktopRelaunch, bool>,
    IQueryHandler<GetDesktopRelaunch, bool>
{
    public Task<bool> HandleAsync(RequestDesktopClose command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        var lifetime = services.GetService<IDesktopLifetime>()
            ?? throw new InvalidOperationException("The host composes no life of the app to close.");
        return lifetime.RequestCloseAsync(cancellationToken);
    }

    public Task<bool> HandleAsync(RequestDesktopRelaunch command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        return services.GetService<IDesktopRelaunch>() is { CanRelaunch: true } relaunch
            ? relaunch.RequestRelaunchAsync(cancellationToken)
            : Task.FromResult(false);
    }

    public Task<bool> HandleAsync(GetDesktopRelaunch query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        return Task.FromResult(services.GetService<IDesktopRelaunch>()?.CanRelaunch ?? false);
    }
}
