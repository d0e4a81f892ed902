using System.Text.Json;
using System.Text.Json.Nodes;

namespace Jalronor.Sdk.Desktop.Records;

/// <summary>Reads a file of records, determining how it is formatted before reading it at all.
/// What's in the file is read entirely, and each of its records parsed only as far as it takes to
/// open what reads it; the contents of a JSON entry are not.</summary>
public static class RecordFileReader
{
  /// <summary>How many characters are examined when determining the delimiter of a CSV. Always the
  /// first ones of the file.</summary>
  private const int LookedAhead = 65536;
  /// <summary>How many lines are looked at when determining the delimiter of a CSV.</summary>
  private const int LinesLookedAt = 10;

  /// <summary>Reads the records of a file, as they are read from beginning to end.</summary>
  /// <param name="content">What's in the file. Always read from beginning to end, although not at
  /// once — see <see cref="PreviewAsync(Stream,RecordFileFormat,int,CancellationToken)">
  /// PreviewAsync</see> to read only its beginning.</param>
  /// <param name="format">The format the file is in.</param>
  /// <param name="cancellationToken"></param>
  public static IAsyncEnumerable<RecordFileEntry> ReadAsync(Stream content,
    RecordFileFormat format, CancellationToken cancellationToken) =>
    ReadAsync(content, format, RecordFileReading.Default, cancellationToken);

  /// <summary>Reads the records of a file, as they are read from beginning to end.</summary>
  /// <param name="content">What's in the file. Always read from beginning to end, although not at
  /// once — see <see cref="PreviewAsync(Stream,RecordFileFormat,int,RecordFileReading,
  /// CancellationToken)">PreviewAsync</see> to read only its beginning.</param>
  /// <param name="format">The format the file is in.</param>
  /// <param name="reading">How the file is read — see <see cref="RecordFileReading"/>.</param>
  /// <param name="cancellationToken"></param>
  public static IAsyncEnumerable<RecordFileEntry> ReadAsync(Stream content,
    RecordFileFormat format, RecordFileReading reading, CancellationToken cancellationToken)
  {
    ArgumentNullException.ThrowIfNull(content);
    Checked(format, reading);

    // The iterator runs nothing until enumeration starts, so the argument checks above are kept
    // outside it to make them throw when ReadAsync is called.
    return EntriesAsync(content, format, reading, cancellationToken);
  }

  /// <summary>A preview of a file of records. Only what's needed to set up a filtering view: the
  /// parsed first records and the layout they're laid out in, which tells that the rest of the
  /// file can be parsed and created the same way. See <see cref="RecordFilePreview"/>.</summary>
  /// <param name="content">What's in the file. Not necessarily read to its end.</param>
  /// <param name="format">The format the file is in.</param>
  /// <param name="count">How many of the records are parsed, at most.</param>
  /// <param name="cancellationToken"></param>
  public static Task<RecordFilePreview> PreviewAsync(Stream content, RecordFileFormat format,
    int count, CancellationToken cancellationToken) =>
    PreviewAsync(content, format, count, RecordFileReading.Default, cancellationToken);

  /// <summary>A preview of a file of records. Only what's needed to set up a filtering view: the
  /// parsed first records and the layout they're laid out in, which tells that the rest of the
  /// file can be parsed and created the same way. See <see cref="RecordFilePreview"/>.</summary>
  /// <param name="content">What's in the file. Not necessarily read to its end.</param>
  /// <param name="format">The format the file is in.</param>
  /// <param name="count">How many of the records are parsed, at most.</param>
  /// <param name="reading">How the file is read — see <see cref="RecordFileReading"/>.</param>
  /// <param name="cancellationToken"></param>
  public static async Task<RecordFilePreview> PreviewAsync(Stream content, RecordFileFormat format,
    int count, RecordFileReading reading, CancellationToken cancellationToken)
  {
    ArgumentNullException.ThrowIfNull(content);
    Checked(format, reading);
    // A count of zero would never match the check after Add, so the whole stream would be read;
    // requiring at least one keeps the preview short.
    ArgumentOutOfRangeException.ThrowIfLessThan(count, 1);

    // One text reader serves both layout detection and entries, so the header row, the leading
    // whitespace and the opening '[' that layout detection consumes are not read again as records.
    using var text = new RecordFileText(content);
    var layout = await LayoutAsync(text, format, reading, cancellationToken);

    var entries = new List<RecordFileEntry>(count);
    await foreach (var entry in EntriesAsync(text, layout, reading, cancellationToken))
    {
      entries.Add(entry);
      if (entries.Count == count)
      {
        // Stopping here leaves the rest of the stream unread.
        break;
      }
    }

    return new RecordFilePreview
    {
      Format = layout.Format,
      Delimiter = layout.Delimiter,
      Header = layout.Header,
      Entries = entries,
    };
  }

  private static void Checked(RecordFileFormat format, RecordFileReading reading)
  {
    ArgumentNullException.ThrowIfNull(reading);
    if (!Enum.IsDefined(format))
    {
      throw new ArgumentOutOfRangeException(nameof(format), format,
        "Not a format of a file of records.");
    }
    // A null delimiter asks for detection, so only a given one is checked.
    if (reading.Delimiter is { } delimiter && !Enum.IsDefined(delimiter))
    {
      throw new ArgumentOutOfRangeException(nameof(reading), delimiter,
        "Not a separator of a CSV.");
    }
  }

  /// <summary>The records of <paramref name="content"/>, opened for reading.</summary>
  private static async IAsyncEnumerable<RecordFileEntry> EntriesAsync(Stream content,
    RecordFileFormat format, RecordFileReading reading,
    [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
  {
    using var text = new RecordFileText(content);
    var layout = await LayoutAsync(text, format, reading, cancellationToken);

    await foreach (var entry in EntriesAsync(text, layout, reading, cancellationToken))
    {
      yield return entry;
    }
  }

  private static IAsyncEnumerable<RecordFileEntry> EntriesAsync(RecordFileText text,
    Layout layout, RecordFileReading reading, CancellationToken cancellationToken) =>
    layout.Format switch
    {
      RecordFileFormat.Json => JsonList.ReadAsync(text, reading.MaxRecordLength, cancellationToken),
      RecordFileFormat.JsonLines =>
        JsonLines.ReadAsync(text, reading.MaxRecordLength, cancellationToken),
      _ => Csv.ReadAsync(text, Csv.CharOf(layout.Delimiter!.Value), layout.Header,
        layout.HeaderTooLargeAt, layout.HeaderUnclosed, reading.MaxRecordLength, cancellationToken),
    };

  private static async Task<Layout> LayoutAsync(RecordFileText text, RecordFileFormat format,
    RecordFileReading reading, CancellationToken cancellationToken)
  {
    if (format == RecordFileFormat.Csv)
    {
      var delimiter = reading.Delimiter;
      if (delimiter is null)
      {
        // Detection looks only at the start of the file, so a file whose first lines are not
        // representative may be misjudged.
        await text.ReadAheadAsync(LookedAhead, cancellationToken);
        delimiter = DelimiterOf(text.Ahead);
      }

      var header = await Csv.HeaderAsync(text, Csv.CharOf(delimiter.Value),
        reading.MaxRecordLength, cancellationToken);
      // For an oversized or unclosed header, the header is left empty and its line is passed on
      // through HeaderTooLargeAt to the CSV reader, with HeaderUnclosed telling the two apart.
      return header.TooLarge || header.Unclosed
        ? new(RecordFileFormat.Csv, delimiter, [], header.Line, header.Unclosed)
        : new(RecordFileFormat.Csv, delimiter, header.Cells);
    }

    // A negative peek means the end of the stream. Empty or all-whitespace content therefore ends
    // up as JSON lines.
    while (await text.PeekAsync(cancellationToken) is var peeked && peeked >= 0 &&
      char.IsWhiteSpace((char)peeked))
    {
      await text.ReadAsync(cancellationToken);
    }

    // Only a leading '[' makes a JSON array, and it is consumed here so the list reader starts at
    // the first element. Anything else, including '{', is read as JSON lines.
    if (await text.PeekAsync(cancellationToken) == '[')
    {
      await text.ReadAsync(cancellationToken);
      return new(RecordFileFormat.Json, null, null);
    }

    return new(RecordFileFormat.JsonLines, null, null);
  }

  private static RecordFileDelimiter DelimiterOf(ReadOnlySpan<char> start)
  {
    var lines = Csv.LinesOf(start, LinesLookedAt);
    // Empty content falls back to a comma.
    if (lines.Count == 0)
    {
      return RecordFileDelimiter.Comma;
    }

    // When none of the candidates occurs on the first line, the file is taken as a single column.
    if (Delimiters.All(delimiter => Csv.Count(lines[0], Csv.CharOf(delimiter)) == 0))
    {
      return RecordFileDelimiter.None;
    }

    var tried = Delimiters
      .Select(delimiter => (Delimiter: delimiter,
        Count: lines.Select(line => Csv.Count(line, Csv.CharOf(delimiter))).ToArray()));

    // Prefer a delimiter found the same nonzero number of times on every looked-at line, taking
    // the highest count. For example, comma counts 3,3,3 beat semicolon counts 4,2,4. Equal counts
    // keep the order of Delimiters because the ordering is stable.
    return tried
      .Where(candidate => candidate.Count[0] > 0 &&
        candidate.Count.All(found => found == candidate.Count[0]))
      .OrderByDescending(candidate => candidate.Count[0])
      .Select(candidate => (RecordFileDelimiter?)candidate.Delimiter)
      .FirstOrDefault()
      ?? Delimiters.MaxBy(delimiter => Csv.Count(lines[0], Csv.CharOf(delimiter)));
  }

  /// <summary>
  /// This order decides ties: comma, then semicolon, then tab.
  /// </summary>
  private static readonly RecordFileDelimiter[] Delimiters =
  [
    RecordFileDelimiter.Comma,
    RecordFileDelimiter.Semicolon,
    RecordFileDelimiter.Tab,
  ];

  /// <summary>What was determined of how a file is laid out.</summary>
  private sealed record Layout(RecordFileFormat Format, RecordFileDelimiter? Delimiter,
    IReadOnlyList<string>? Header, int? HeaderTooLargeAt = null, bool HeaderUnclosed = false);
}
