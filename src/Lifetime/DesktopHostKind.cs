namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>The machine the app runs on.</summary>
public enum DesktopHostKind
{
    /// <summary>A preview in a browser page.</summary>
    Preview,

    /// <summary>A console, with no window.</summary>
    Console,
}
