namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>The colour a project is told apart by.</summary>
public enum IdentityColor
{
    /// <summary>Red.</summary>
    Red = 0,

    /// <summary>Orange.</summary>
    Orange,

    /// <summary>Amber.</summary>
    Amber,

    /// <summary>Green.</summary>
    Green,

    /// <summary>Teal.</summary>
    Teal,

    /// <summary>Blue.</summary>
    Blue,

    /// <summary>Indigo.</summary>
    Indigo,

    /// <summary>Purple.</summary>
    Purple,

    /// <summary>Pink.</summary>
    Pink,
}
