namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>Why organising the saved projects was refused.</summary>
public enum ProjectOrganizeRefusal
{
    /// <summary>No project has the id.</summary>
    ProjectGone,

    /// <summary>The folder's name is blank.</summary>
    FolderRequired,

    /// <summary>The folder's name is too long.</summary>
    FolderTooLong,

    /// <summary>The folder's name holds a slash.</summary>
    FolderHasSlash,

    /// <summary>Another folder has the name.</summary>
    FolderTaken,

    /// <summary>The project's name is blank.</summary>
    NameRequired,

    /// <summary>The project's name is too long.</summary>
    NameTooLong,
}
