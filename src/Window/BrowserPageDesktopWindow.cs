using Jalronor.Sdk.Desktop.Lifecycle;

namespace Jalronor.Sdk.Desktop.Window;

/// <summary>
/// The window of the browser host, shown with the chrome of
/// <see cref="DesktopWindowChrome.MacOSPicture"/>.
/// </summary>
/// <remarks>
/// There is no desktop window beneath: the state stays normal and is never
/// told to change, a drag region is ignored, and minimizing and maximizing do
/// nothing.
/// </remarks>
public sealed class BrowserPageDesktopWindow : IDesktopWindow
{
    /// <summary>
    /// Holds no state, so one instance serves every caller.
    /// </summary>
    public static readonly BrowserPageDesktopWindow Instance = new();

    public DesktopWindowChrome Chrome => DesktopWindowChrome.MacOSPicture;

    public DesktopWindowState State => DesktopWindowState.Normal;

    /// <summary>
    /// The state never changes, so a handler is neither kept nor ever called.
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
        // Null is still refused, as with a real window, though the region is not used.
        ArgumentNullException.ThrowIfNull(region);
    }

    public Task MinimizeAsync(CancellationToken cancellationToken)
        => Task.CompletedTask;

    public Task ToggleMaximizedAsync(CancellationToken cancellationToken)
        => Task.CompletedTask;
}
