namespace Jalronor.Sdk.Desktop.Records;

/// <summary>What separates the cells of a CSV.</summary>
public enum RecordFileDelimiter
{
    /// <summary>A comma.</summary>
    Comma,

    /// <summary>A semicolon.</summary>
    Semicolon,

    /// <summary>A tab.</summary>
    Tab,

    /// <summary>Nothing: each line is taken as a single column.</summary>
    None,
}
