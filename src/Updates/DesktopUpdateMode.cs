namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>How an update reaches the app.</summary>
public enum DesktopUpdateMode
{
    /// <summary>The person installs it from its package.</summary>
    Download,

    /// <summary>The app installs it itself.</summary>
    Install,

    /// <summary>The app applies it in place: the same mode as <see cref="Install"/>, under another name.</summary>
    ApplyInPlace = Install,
}
