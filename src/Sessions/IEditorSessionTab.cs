namespace Jalronor.Sdk.Desktop.Sessions;

/// <summary>A tab of an editor session; tabs with the same key are one tab.</summary>
public interface IEditorSessionTab
{
    /// <summary>What the tab is known by, compared ordinally.</summary>
    string Key { get; }
}
