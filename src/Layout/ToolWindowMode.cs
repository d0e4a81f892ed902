namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>How a tool window is shaped; the names are kept on disk.</summary>
public enum ToolWindowMode
{
    /// <summary>Docked against its side.</summary>
    Docked = 0,

    /// <summary>Floating over the editor.</summary>
    Floating,
}
