namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>A shelf of the list of projects.</summary>
public enum ProjectShelf
{
    /// <summary>The favourite projects.</summary>
    Favorites,

    /// <summary>The projects in no folder.</summary>
    Loose,
}
