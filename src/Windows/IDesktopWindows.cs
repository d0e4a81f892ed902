namespace Jalronor.Sdk.Desktop.Windows;

/// <summary>The windows of the app that are open.</summary>
public interface IDesktopWindows
{
    /// <summary>Raised when a window was moved or resized.</summary>
    event Action<DesktopWindowId, DesktopWindowBounds>? BoundsChanged;

    /// <summary>Resizes a window.</summary>
    void Resize(DesktopWindowId window, double width, double height);
}
