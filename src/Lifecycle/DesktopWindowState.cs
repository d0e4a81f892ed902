namespace Jalronor.Sdk.Desktop.Lifecycle;

/// <summary>How the host window is shown.</summary>
public enum DesktopWindowState
{
    /// <summary>At its size.</summary>
    Normal,

    /// <summary>Minimized.</summary>
    Minimized,

    /// <summary>Maximized.</summary>
    Maximized,
}
