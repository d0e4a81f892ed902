namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>The edge of the editor a tool window is docked against; the names are kept on disk.</summary>
public enum ToolWindowSide
{
    /// <summary>The left edge.</summary>
    Left,

    /// <summary>The right edge.</summary>
    Right,

    /// <summary>The bottom edge.</summary>
    Bottom,
}
