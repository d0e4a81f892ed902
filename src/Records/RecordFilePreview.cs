using System.Text.Json.Nodes;

namespace Jalronor.Sdk.Desktop.Records;

/// <summary>A preview of a file of records, cheaply determined. Only what's needed to set up a
/// filtering view: the parsed first records and the layout they're laid out in, which tells that
/// the rest of the file can be parsed and created the same way.</summary>
public sealed record RecordFilePreview
{
  /// <summary>The format the file is in.</summary>
  public required RecordFileFormat Format { get; init; }

  /// <summary>The delimiter between the cells of a record, or <see langword="null"/> when the file
  /// is not a CSV.</summary>
  public RecordFileDelimiter? Delimiter { get; init; }

  /// <summary>The names of the cells of a record of a CSV that has a header, or
  /// <see langword="null"/> when the file does not have one or is not a CSV.</summary>
  public IReadOnlyList<string>? Header { get; init; }

  /// <summary>The first records of the file, parsed. Every record of the file can be parsed in the
  /// same way, which is what you should limit yourself to. Those records of a JSON that are not
  /// objects appear exactly as they are in the file, since no property can be attributed to
  /// them.</summary>
  public required IReadOnlyList<RecordFileEntry> Entries { get; init; }
}
