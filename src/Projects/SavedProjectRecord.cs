using System.Collections.Generic;
using System.Text.Json;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// A saved project as it is written to the file: the fields common to every
/// domain and the details of its own domain, already resolved to JSON.
/// </summary>
internal sealed record SavedProjectRecord
{
    /// <summary>
    /// The identifier of the project.
    /// </summary>
    public string Id { get; init; }

    /// <summary>
    /// The name of the project, the one of the tabs.
    /// </summary>
    public string Name { get; init; }

    /// <summary>
    /// The grouping folder of the project in the grid, or null when it does
    /// not belong to any folder.
    /// </summary>
    public string? Folder { get; init; }

    /// <summary>
    /// Whether the project is marked as a favorite.
    /// </summary>
    public bool Favorite { get; init; }

    /// <summary>
    /// The colour tag of the project in hex '#RRGGBB', or null when it has
    /// none.
    /// </summary>
    public string? Color { get; init; }

    /// <summary>
    /// When the project was saved, or null when it is not known.
    /// </summary>
    public DateTimeOffset? CreatedAt { get; init; }

    /// <summary>
    /// The names of the secrets that its details need and that were not
    /// available when it was saved.
    /// </summary>
    public IReadOnlyList<string> MissingSecrets { get; init; }

    /// <summary>
    /// The details of the project in their own shape.
    /// </summary>
    public JsonElement Details { get; init; }
}
