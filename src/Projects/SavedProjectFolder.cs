using System.Collections.Generic;
using System.Linq;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>One folder of the saved projects, and what they are within it.</summary>
public sealed record SavedProjectFolder<T>
{
    /// <summary>Empty for the projects in no folder.</summary>
    public required string Name { get; init; }

    /// <summary>
    /// The projects filed under Name. For the empty Name, these are the ones in no folder.
    /// </summary>
    public required IReadOnlyList<T> Projects { get; init; }
}

/// <summary>Lookups of the folders the saved projects are in, by name and case-insensitively.</summary>
internal static class SavedProjectFolders
{
    /// <summary>
    /// The folder among those of <paramref name="projects"/> that is named <paramref name="name"/>, as the projects
    /// spell it, or <see langword="null"/> when no project is in such a folder.
    /// </summary>
    public static ProjectFolderName? Named<TDetails>(IEnumerable<SavedProject<TDetails>> projects, ProjectFolderName name)
        where TDetails : ISavedProjectDetails =>
        projects.Select(project => project.Folder)
            .FirstOrDefault(folder => folder is not null && folder.IsTheSameAs(name));

    /// <summary>Whether <paramref name="project"/> resides in the folder named <paramref name="name"/>.</summary>
    public static bool IsIn<TDetails>(SavedProject<TDetails> project, ProjectFolderName name)
        where TDetails : ISavedProjectDetails
    {
        // A project in no folder is in no named folder. The name is matched by IsTheSameAs, not by
        // exact spelling.
        var folderName = project.Folder;
        return folderName is not null && folderName.IsTheSameAs(name);
    }
}
