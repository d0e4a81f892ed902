namespace Jalronor.Sdk.Desktop.Welcome;

/// <summary>
/// The welcome a surface was showing last, to say it before the running process has come up: its
/// markup and the classes on its root element, kept at the moment the surface became offline.
/// </summary>
public sealed record LastWelcome
{
    /// <summary>The markup to say before the actual one is known.</summary>
    public required string Html { get; init; }

    /// <summary>The classes that keep it the styling it was seen with.</summary>
    public required string RootClasses { get; init; }

    /// <summary>The version of the app the welcome was said for.</summary>
    public required string Version { get; init; }
}
