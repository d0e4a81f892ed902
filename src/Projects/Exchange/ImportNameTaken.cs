namespace Jalronor.Sdk.Desktop.Projects.Exchange;

/// <summary>What already had the name of an arriving connection.</summary>
public enum ImportNameTaken
{
    /// <summary>Nothing.</summary>
    None = 0,

    /// <summary>A saved project.</summary>
    Saved,

    /// <summary>An earlier connection of the same file.</summary>
    InFile,
}
