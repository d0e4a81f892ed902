using Jalronor.Sdk.Desktop.Lifecycle;

namespace Jalronor.Sdk.Desktop.Window;

/// <summary>
/// The instance of the machine for when the operation has no window of its
/// own.
/// </summary>
/// <remarks>
/// It has no chrome (<see cref="DesktopWindowChrome.None"/>); minimizing and
/// maximizing do nothing, and a change of the state is never told.
/// </remarks>
public sealed class ChromelessDesktopWindow : IDesktopWindow
{
    /// <summary>
    /// Holds no state, so one instance serves every caller.
    /// </summary>
    public static readonly ChromelessDesktopWindow Instance = new();

    public DesktopWindowChrome Chrome => DesktopWindowChrome.None;

    public DesktopWindowState State => DesktopWindowState.Normal;

    /// <summary>
    /// Handlers are dropped: there is no state change to tell.
    /// </summary>
    public event Action<DesktopWindowState>? StateChanged
    {
        add
        {
        }
        remove
        {
        }
    }

    public void SetDragRegion(WindowDragRegion region)
    {
        // Null is refused as elsewhere; a region has nothing to apply to without chrome.
        ArgumentNullException.ThrowIfNull(region);
    }

    public Task MinimizeAsync(CancellationToken cancellationToken)
        => Task.CompletedTask;

    public Task ToggleMaximizedAsync(CancellationToken cancellationToken)
        => Task.CompletedTask;
}
