namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>The kind of ending a close guard is asked about.</summary>
public enum DesktopEnding
{
    /// <summary>The window closing.</summary>
    Close,

    /// <summary>The app quitting.</summary>
    Quit,

    /// <summary>The app opening again.</summary>
    Relaunch,

    /// <summary>The app restarting into an update.</summary>
    Restart,
}
