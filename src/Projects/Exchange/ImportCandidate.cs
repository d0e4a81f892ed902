using System;
using System.Collections.Generic;

namespace Jalronor.Sdk.Desktop.Projects.Exchange;

/// <summary>One saved project, ready to be weighed for import.</summary>
/// <remarks>
/// <para>
/// <see cref="Folder"/> carries only what the file said: the folder's
/// <em>name</em>.
/// </para>
/// <para>
/// <b><see cref="NameInFile"/> is what the file called the project.</b>
/// A renamed candidate keeps it untouched; only <see cref="Name"/> changes.
/// </para>
/// </remarks>
public sealed record ImportCandidate
{
    /// <summary>The identity the project will carry when it lands.</summary>
    public required Guid Id { get; init; }

    /// <summary>The project's index <em>in the file</em>.</summary>
    public required int Index { get; init; }

    /// <summary>The name it will land under (may have been renamed).</summary>
    public required string Name { get; init; }

    /// <summary>The name the file carried.</summary>
    public required string NameInFile { get; init; }

    /// <summary>Why the name could not be carried as-is.</summary>
    public ImportNameTaken NameTakenBy { get; init; }

    /// <summary>What makes it distinguishable.</summary>
    public required string Summary { get; init; }

    /// <summary>Its monogram.</summary>
    public required string Initials { get; init; }

    /// <summary>Its colour.</summary>
    public required IdentityColor Color { get; init; }

    /// <summary>The folder's name as the file carried it, or "" for none.</summary>
    public string Folder { get; init; } = "";

    /// <summary>True if <see cref="Folder"/> does not already exist and is to be created.</summary>
    public bool NewFolder { get; init; }

    /// <summary>Whether it arrives marked Favorite.</summary>
    public bool Favorite { get; init; }

    /// <summary>True if its connections travel through the tunnel.</summary>
    public bool Tunneled { get; init; }

    /// <summary>
    /// Secrets this project needs that are not available.  Non-empty means
    /// it will arrive with connections unable to open.
    /// </summary>
    public IReadOnlyList<string> MissingSecrets { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Certificate or key files this project references that are not
    /// available on this machine.
    /// </summary>
    public IReadOnlyList<string> MissingFiles { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Refusals and adjustments from the rules, graded by
    /// <see cref="ImportWarning.Code"/>.
    /// </summary>
    public IReadOnlyList<ImportWarning> Warnings { get; init; } = Array.Empty<ImportWarning>();

    /// <summary>True if the name was changed from the file's.</summary>
    public bool Renamed => !string.Equals(Name, NameInFile, StringComparison.Ordinal);
}
