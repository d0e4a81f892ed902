using Jalronor.Sdk.Desktop.Lifecycle;

namespace Jalronor.Sdk.Desktop.Window;

/// <summary>The frame of the host window, as the page controls it.</summary>
public interface IDesktopWindow
{
    /// <summary>The frame the page draws.</summary>
    DesktopWindowChrome Chrome { get; }

    /// <summary>How the window is shown.</summary>
    DesktopWindowState State { get; }

    /// <summary>Raised when <see cref="State"/> changes.</summary>
    event Action<DesktopWindowState>? StateChanged;

    /// <summary>Where the window can be dragged by.</summary>
    void SetDragRegion(WindowDragRegion region);

    /// <summary>Minimizes the window.</summary>
    Task MinimizeAsync(CancellationToken cancellationToken);

    /// <summary>Maximizes the window, or gives it its size back.</summary>
    Task ToggleMaximizedAsync(CancellationToken cancellationToken);
}
