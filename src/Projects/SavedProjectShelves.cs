using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>Groups saved projects into Favorites, loose saved projects, and named folders.</summary>
public sealed record SavedProjectShelves<T>
{
    /// <summary>
    /// Invariant culture keeps folder order independent of the user's locale.
    /// </summary>
    private static readonly StringComparer Alphabetical = StringComparer.Create(CultureInfo.InvariantCulture, ignoreCase: true);

    /// <summary>Builds stable shelves from the shell's current saved-project values.</summary>
    public static SavedProjectShelves<T> Of(IEnumerable<T> projects, Func<T, string?> folderOf, Func<T, bool> favorite) {
        ArgumentNullException.ThrowIfNull(projects);
        ArgumentNullException.ThrowIfNull(folderOf);
        ArgumentNullException.ThrowIfNull(favorite);

        // Enumerates the input once; favorite and folderOf still run several times per project
        // below, so each should return the same answer every call.
        var all = projects.ToList();
        // Favorites win: a favorite with a folder appears only in Favorites.
        var notFavorite = all.Where(project => !favorite(project)).ToList();
        // Folders group case-insensitively, so "Work" and "work" share one folder named by
        // whichever spelling comes first.
        return new() {
            Favorites = [.. all.Where(favorite)],
            Loose = [.. notFavorite.Where(project => folderOf(project) is null)],
            Folders = [.. notFavorite.Where(project => folderOf(project) is not null)
                .GroupBy(folderOf, StringComparer.OrdinalIgnoreCase)
                .OrderBy(folder => folder.Key, Alphabetical)
                .Select(folder => new SavedProjectFolder<T> { Name = folder.Key!, Projects = [.. folder] })]
        };
    }

    /// <summary>Builds flat shelves that hold every plan as loose, with no favorites or folders.</summary>
    public static SavedProjectShelves<T> LooseOnly(IEnumerable<T> projects) {
        ArgumentNullException.ThrowIfNull(projects);
        return new() {
            Favorites = [],
            Loose = [.. projects],
            Folders = []
        };
    }

    /// <summary>Favorite plans in shell-provided order.</summary>
    public required IReadOnlyList<T> Favorites { get; init; }

    /// <summary>Unfiled plans in shell-provided order.</summary>
    public required IReadOnlyList<T> Loose { get; init; }

    /// <summary>Named folders in case-insensitive alphabetical order.</summary>
    public required IReadOnlyList<SavedProjectFolder<T>> Folders { get; init; }
}
