namespace Jalronor.Sdk.Desktop.Records;

/// <summary>Why a record of a file could not be read.</summary>
public enum RecordFileFault
{
    /// <summary>The record is longer than the reading allows.</summary>
    RecordTooLarge,

    /// <summary>A quoted cell is not closed.</summary>
    UnclosedQuote,

    /// <summary>The row has another count of cells than the header.</summary>
    CellCountMismatch,

    /// <summary>The JSON array is not closed.</summary>
    UnclosedList,

    /// <summary>The record is no valid JSON.</summary>
    InvalidJson,
}
