using Jalronor.Sdk.Desktop.Lifetime;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Preview;

/// <summary>
/// Opening the app again, asking the host to quit, and the window closing, shown as far as a preview holds them. The relaunch loads the window again from the root; quitting and the window closing both go back to the root. The close guards the application registers are asked before an end or a relaunch.
/// </summary>
public sealed class PreviewDesktopLifetime : IDesktopLifetime, IDesktopRelaunch, IDesktopGuardedEnd
{
    /// <summary>The root of the application, the first page of it.</summary>
    private const string TheRoot = "/";

    private readonly NavigationManager _navigation;
    private readonly ILogger<PreviewDesktopLifetime> _logger;
    private readonly DesktopCloseGuards _guards;
    private readonly DesktopRelaunch _relaunch;

    /// <summary>Initializes a new instance of the <see cref="PreviewDesktopLifetime"/> class.</summary>
    /// <param name="navigation">The navigation of the application.</param>
    /// <param name="logger">The log where each call is noted.</param>
    public PreviewDesktopLifetime(NavigationManager navigation, ILogger<PreviewDesktopLifetime> logger)
    {
        ArgumentNullException.ThrowIfNull(navigation);
        ArgumentNullException.ThrowIfNull(logger);
        _navigation = navigation;
        _logger = logger;
        // The guards call End once every guard allows an ending, so quitting reaches the root only
        // through them.
        _guards = new(End, logger);
        // The relaunch shares the same guards, so a guard that refuses a quit also refuses a
        // relaunch.
        _relaunch = new() { Guards = _guards, Relaunch = Reload };
    }

    /// <inheritdoc cref="IDesktopRelaunch.CanRelaunch" />
    public bool CanRelaunch => _relaunch.CanRelaunch;

    /// <inheritdoc cref="DesktopCloseGuards.Ending" />
    public bool Ending => _guards.Ending;

    /// <summary>The close guards asked before an end.</summary>
    internal DesktopCloseGuards Guards => _guards;

    /// <summary>Asks the host to quit, through its close guards.</summary>
    public void Quit() => _guards.Quit();

    /// <summary>The host sent the close event of the window: go back to the root.</summary>
    internal void CloseWindow()
    {
        _logger.LogInformation("The window was closed, which the preview shows by going back to the root.");
        // A plain navigation keeps the circuit and its state alive; only the relaunch forces a
        // full load.
        _navigation.NavigateTo(TheRoot);
    }

    /// <inheritdoc cref="DesktopCloseGuards.RequestEndAsync" />
    public Task<bool> RequestEndAsync(DesktopEnding ending, Func<Task> end, CancellationToken cancellationToken) => _guards.RequestEndAsync(ending, end, cancellationToken);

    /// <inheritdoc cref="DesktopCloseGuards.RequestCloseAsync" />
    public Task<bool> RequestCloseAsync(CancellationToken cancellationToken) => _guards.RequestCloseAsync(cancellationToken);

    /// <inheritdoc cref="DesktopRelaunch.RequestRelaunchAsync" />
    public Task<bool> RequestRelaunchAsync(CancellationToken cancellationToken) => _relaunch.RequestRelaunchAsync(cancellationToken);

    /// <inheritdoc cref="IDesktopGuardedEnd.AddCloseGuard(Func{CancellationToken, Task{bool}})"/>
    public IDisposable AddCloseGuard(Func<CancellationToken, Task<bool>> canClose) => _guards.AddCloseGuard(canClose);

    /// <inheritdoc cref="IDesktopGuardedEnd.AddCloseGuard(Func{DesktopEnding, CancellationToken, Task{bool}})"/>
    public IDisposable AddCloseGuard(Func<DesktopEnding, CancellationToken, Task<bool>> canClose) => _guards.AddCloseGuard(canClose);

    /// <summary>The end the guards of the end allowed: go back to the root.</summary>
    private void End()
    {
        _logger.LogInformation("The app was asked to quit, which the preview shows by going back to the root.");
        // This is the only effect of an allowed end: the process is never stopped, so the preview
        // stays open after a quit.
        _navigation.NavigateTo(TheRoot);
    }

    /// <summary>The relaunch the guards allowed: load the window again from the root, not the re-execution of a process.</summary>
    private void Reload()
    {
        _logger.LogInformation("The app was asked to open again, which the preview shows by loading the window again.");
        // forceLoad makes the browser reload the page, dropping the in-memory state of the
        // components, which is the closest a preview comes to a new process.
        _navigation.NavigateTo(TheRoot, forceLoad: true);
    }
}
