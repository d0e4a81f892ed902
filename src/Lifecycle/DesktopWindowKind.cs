namespace Jalronor.Sdk.Desktop.Lifecycle;

/// <summary>The kind of a window of the app, told by its route.</summary>
public enum DesktopWindowKind
{
    /// <summary>The welcome window.</summary>
    Welcome,

    /// <summary>A window of work.</summary>
    Workbench,
}
