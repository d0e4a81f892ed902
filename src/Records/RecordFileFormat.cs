namespace Jalronor.Sdk.Desktop.Records;

/// <summary>The format of a file of records.</summary>
public enum RecordFileFormat
{
    /// <summary>Comma-separated values, with a header.</summary>
    Csv,

    /// <summary>A JSON array of records.</summary>
    Json,

    /// <summary>One JSON record a line.</summary>
    JsonLines,
}
