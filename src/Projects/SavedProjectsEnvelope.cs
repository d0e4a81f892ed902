using System.Collections.Generic;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// The persistence envelope of the saved projects of the service.
/// </summary>
internal sealed record SavedProjectsEnvelope
{
    /// <summary>
    /// The current version of the envelope.
    /// </summary>
    public const int CurrentVersion = 2;

    /// <summary>
    /// The version of the saved projects for the root of the
    /// persistence file.
    /// </summary>
    public required int Version { get; init; }

    /// <summary>
    /// The saved projects of the file.
    /// </summary>
    public IReadOnlyList<SavedProjectRecord> Projects { get; init; }
}
