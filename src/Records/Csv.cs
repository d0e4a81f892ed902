/*
 * Reads delimited records from a RecordFileText one character at a time, treating a double-quoted
 * cell as literal text in which a doubled quote stands for one quote. HeaderAsync takes the first
 * non-blank record as the header, and ReadAsync then continues on the same reader, so the header
 * must be read first. ReadAsync yields one entry per non-blank record and stops at the first
 * fault. LinesOf and Count scan text that is already loaded, flipping quote state at every quote
 * character.
 */
namespace Jalronor.Sdk.Desktop.Records;

using System.Collections.Generic;

using System.Text;

internal static class Csv
{
	/// <summary>
	/// Any other value gives null, which never equals a character, so each line then becomes a
	/// single cell.
	/// </summary>
	public static char? CharOf(RecordFileDelimiter delimiter)
	{
		switch (delimiter)
		{
			case RecordFileDelimiter.Comma: return ',';
			case RecordFileDelimiter.Semicolon: return ';';
			case RecordFileDelimiter.Tab: return '\t';
		}

		return null;
	}

	public static async Task<Header> HeaderAsync(RecordFileText text, char? delimiter, int most, CancellationToken cancellationToken)
	{
		for (var record = await RecordAsync(text, delimiter, most, cancellationToken); record is not null; record = await RecordAsync(text, delimiter, most, cancellationToken))
		{
			// An oversized record or an unclosed quote before the header stops the search and
			// reports its line.
			if (record.TooLarge || record.Unclosed) return new Header([], record.Line, record.TooLarge, record.Unclosed);
			if (!record.Blank) return new Header(record.Cells, record.Line, false);
		}
		// Reached only at end of text; the empty cells make ReadAsync yield nothing unless a
		// too-large line is passed.
		return new Header([], text.Line, false);
	}

	public static async IAsyncEnumerable<RecordFileEntry> ReadAsync(RecordFileText text, char? delimiter, IReadOnlyList<string> header, int? headerTooLargeAt, bool headerUnclosed, int most, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
	{
		// A fault in the header becomes the only entry, and headerUnclosed decides which of the
		// two faults it reports.
		if (headerTooLargeAt is { } recordTooLarge) yield return new RecordFileEntry
		{
			Line = recordTooLarge,
			Fault = headerUnclosed ? RecordFileFault.UnclosedQuote : RecordFileFault.RecordTooLarge,
		};
		else if (header.Count > 0) while (true)
			{
				var read = await RecordAsync(text, delimiter, most, cancellationToken);
				if (read is null) break;
				if (read.Unclosed)
				{
					yield return new RecordFileEntry
					{
						Line = read.Line,
						Header = header,
						Fault = RecordFileFault.UnclosedQuote,
					};
					break;
				}
				if (read.TooLarge)
				{
					yield return new RecordFileEntry
					{
						Line = read.Line,
						Header = header,
						Fault = RecordFileFault.RecordTooLarge,
					};
					break;
				}
				if (read.Blank) continue;
				yield return new RecordFileEntry
				{
					Line = read.Line,
					Cells = read.Cells,
					Header = header,
					Fault = read.Cells.Count != header.Count ? RecordFileFault.CellCountMismatch : null,
				};
			}
	}

	public static IReadOnlyList<string> LinesOf(ReadOnlySpan<char> start, int most)
	{
		List<string> lines = new();
		var lineStart = 0;
		var inQuotes = false;
		// Here most limits the number of lines; a newline inside quotes does not split, and a
		// doubled quote flips the state twice, leaving it unchanged.
		for (var i = 0; i < start.Length && lines.Count < most; i++)
		{
			if (start[i] == '"') inQuotes = !inQuotes;
			else if (start[i] == '\n' && !inQuotes)
			{

				Line(start[lineStart..i], lines);
				lineStart = i + 1;
			}
		}
		// A trailing fragment counts only when no full line was found: "a,b" gives one line, but
		// "x\ny" gives only "x".
		if (lines.Count == 0 && lineStart < start.Length) Line(start[lineStart..], lines);
		return lines;
	}

	/// <summary>
	/// Returns the number of delimiters outside quotes, one less than the cell count; with a comma,
	/// a,"b,c" gives 1.
	/// </summary>
	public static int Count(string line, char? delimiter)
	{
		var count = 0;
		var inQuotes = false;
		foreach (var character in line)
		{
			if (character == '"') inQuotes = !inQuotes;
			else if (character == delimiter && !inQuotes) count++;
		}

		return count;
	}

	private static async Task<Record?> RecordAsync(RecordFileText text, char? delimiter, int most, CancellationToken cancellationToken)
	{
		// The start line is captured before reading, so a record whose quoted cells span lines
		// reports where it began.
		var line = text.Line;
		var cells = new List<string>();
		var cell = new StringBuilder();
		var length = 0;
		// Counts characters in the current cell, so a quote opens quoting only at the start of a
		// cell and is kept as text later on.
		var inCell = 0;
		var tooLarge = false;
		var inQuotes = false;
		var quoted = false;
		while (true)
		{
			var read = await text.ReadAsync(cancellationToken);
			if (read < 0)
			{
				if (inQuotes) return new Record(line, [], false, true, false);
				// End of text right after a line break yields no record rather than an empty one.
				if (cells.Count == 0 && cell.Length == 0 && !quoted && !tooLarge) return null;
				return Emit();
			}
			var character = (char)read;
			if (inQuotes)
			{
				if (character != '"') Collect(character);
				else if (await text.PeekAsync(cancellationToken) == '"')
				{
					await text.ReadAsync(cancellationToken);
					Collect('"');
				}
				else
				{
					inQuotes = false;
				}
			}
			else if (character == '"' && inCell == 0)
			{
				inQuotes = true;
				quoted = true;
			}
			else if (character == delimiter)
			{
				if (!tooLarge)
				{
					cells.Add(cell.ToString());
					cell = Builders.Emptied(cell);
				}
				inCell = 0;
				quoted = false;
			}
			else if (character == '\n') return Emit();
			else if (character == '\r')
			{
				if (await text.PeekAsync(cancellationToken) == '\n') await text.ReadAsync(cancellationToken);
				return Emit();
			}
			else Collect(character);
		}

		void Collect(char character)
		{
			inCell++;
			if (tooLarge) return;
			// length is not reset at delimiters, so most caps the whole record: with most 3,
			// "ab,cd" becomes too large at 'd'.
			if (length == most)
			{
				tooLarge = true;
				cells.Clear();
				cell = Builders.Emptied(cell);
				return;
			}
			cell.Append(character);
			length++;
		}

		Record Emit()
		{
			if (tooLarge) return new Record(line, [], false, false, true);
			// Only a line with no characters, delimiters or quotes is blank, so a line holding
			// just "" is a record with one empty cell.
			var blank = cells.Count == 0 && cell.Length == 0 && !quoted;
			cells.Add(cell.ToString());

			return new Record(line, cells, blank, false, false);
		}
	}

	private static void Line(ReadOnlySpan<char> line, List<string> lines)
	{
		// Trimming '\r' makes CRLF text give the same lines as LF text, and empty lines are
		// dropped.
		var trimmed = line.TrimEnd('\r');
		if (!trimmed.IsEmpty) lines.Add(trimmed.ToString());
	}

	public sealed record Header(IReadOnlyList<string> Cells, int Line, bool TooLarge, bool Unclosed = false);

	private sealed record Record(int Line, IReadOnlyList<string> Cells, bool Blank, bool Unclosed, bool TooLarge);
}
