namespace Jalronor.Sdk.Desktop.Updates;

using System.Diagnostics.CodeAnalysis;

/// <summary>
/// A published desktop update. It holds the <see cref="Version"/>, the <see cref="Mode"/>, the package
/// location, the notes, and whether the version is <see cref="Mandatory"/>.
/// </summary>
public sealed record DesktopUpdate
{
    /// <summary>The published version—see <see cref="SemanticVersion"/> for the form the comparison reads.</summary>
    public required string Version { get; init; }

    /// <summary>How the update is taken in—see <see cref="DesktopUpdateMode"/>.</summary>
    public required DesktopUpdateMode Mode { get; init; }

    /// <summary>Where the version's package is published.</summary>
    public Uri? PackageUri { get; init; }

    /// <summary>What changed.</summary>
    public string? Notes { get; init; }

    /// <summary>Whether the version must be taken in rather than declined.</summary>
    public bool Mandatory { get; init; }

    /// <summary>Whether the version's <see cref="Version"/> is newer than <paramref name="version"/>.</summary>
    public bool IsNewerThan(string version)
    {
        // A null version throws, whereas an unparsable one only makes the answer false.
        ArgumentNullException.ThrowIfNull(version);

        // False when either string fails to parse, so an unreadable version never counts as newer.
        // Equal versions are also false, because the comparison must be strictly greater than
        // zero.
        return SemanticVersion.TryParse(Version, out var candidate)
            && SemanticVersion.TryParse(version, out var current)
            && candidate.CompareTo(current) > 0;
    }
}
