namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>
/// An update that has been offered to the user: what is new, and its state while the
/// desktop app is installing it.
/// </summary>
public sealed record OfferedDesktopUpdate
{
    /// <summary>The update that has been offered.</summary>
    public required DesktopUpdate Update { get; init; }

    /// <summary>What is new in the update, if its notes are known.</summary>
    public string? Notes => Update.Notes;

    /// <summary>Whether the update is mandatory.</summary>
    public bool Mandatory => Update.Mandatory;

    /// <summary>Whether a copy of the update is being downloaded.</summary>
    public bool Downloading { get; init; }

    /// <summary>Whether the app is restarting to install the update.</summary>
    public bool Restarting { get; init; }

    /// <summary>The percentage of the update that has been downloaded.</summary>
    public int Progress { get; init; }

    /// <summary>Whether installing the update failed.</summary>
    public bool Failed { get; init; }

    /// <summary>Where the downloaded package of the update lies, or none while it is not downloaded.</summary>
    public string? Package { get; init; }
}
