namespace Jalronor.Sdk.Desktop.Lifecycle;

/// <summary>The frame the page draws around itself.</summary>
public enum DesktopWindowChrome
{
    /// <summary>None.</summary>
    None,

    /// <summary>A picture of a macOS title bar.</summary>
    MacOSPicture,
}
