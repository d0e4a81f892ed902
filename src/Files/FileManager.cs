namespace Jalronor.Sdk.Desktop.Files;

/// <summary>The file browser of the system.</summary>
public enum FileManager
{
    /// <summary>macOS's Finder.</summary>
    Finder,

    /// <summary>Windows' Explorer.</summary>
    Explorer,

    /// <summary>The file browser of a Linux desktop.</summary>
    Nautilus,
}
