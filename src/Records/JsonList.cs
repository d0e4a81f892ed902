/*
 * Reads the elements of a JSON array one at a time from text that follows the opening '['. Each
 * element becomes a parsed record, a too-large fault or a parse fault, tagged with its starting
 * line. Elements are split by scanning characters while tracking bracket depth and string state,
 * so commas and brackets inside nested arrays, objects or strings don't end an element. If input
 * runs out before the closing ']', an unclosed-list fault is added.
 */
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace Jalronor.Sdk.Desktop.Records;

internal static class JsonList
{
    public static async IAsyncEnumerable<RecordFileEntry> ReadAsync(
        RecordFileText text,
        int most,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var recordText = new StringBuilder();

        while (true)
        {
            int next;

            while (true)
            {
                // Peeking skips whitespace without consuming the first character of the element.
                next = await text.PeekAsync(cancellationToken).ConfigureAwait(false);

                if (next < 0 || !char.IsWhiteSpace((char)next))
                {
                    break;
                }

                await text.ReadAsync(cancellationToken).ConfigureAwait(false);
            }

            if (next < 0)
            {
                yield return new RecordFileEntry
                {
                    Line = text.Line,
                    Fault = RecordFileFault.UnclosedList,
                };

                yield break;
            }

            // A ']' here closes an empty list, or ends one after a trailing comma, without
            // yielding an entry.
            if (next == ']')
            {
                yield break;
            }

            var startedAt = text.Line;

            recordText = Builders.Emptied(recordText);

            var depth = 0;
            var inString = false;
            var escaped = false;
            var tooLarge = false;

            while (true)
            {
                next = await text.ReadAsync(cancellationToken).ConfigureAwait(false);

                if (next < 0)
                {
                    break;
                }

                var character = (char)next;

                // The character after a backslash inside a string is taken literally, so an
                // escaped quote doesn't close the string.
                if (escaped)
                {
                    escaped = false;
                }
                else if (inString)
                {
                    escaped = character == '\\';
                    inString = character != '"';
                }
                else if (character == '"')
                {
                    inString = true;
                }
                else if (character is '[' or '{')
                {
                    depth++;
                }
                else if (character is ']' or '}' && depth > 0)
                {
                    depth--;
                }
                else if (character is ',' or ']' && depth == 0)
                {
                    // A ',' or ']' at depth zero outside a string ends the element and is not
                    // added to its text; a '}' at depth zero is kept and left for the parser to
                    // reject.
                    break;
                }

                // Scanning goes on past the limit so the next element starts after the right
                // delimiter; with most 3, "1234" becomes too large when '4' arrives.
                if (!tooLarge)
                {
                    if (recordText.Length == most)
                    {
                        tooLarge = true;
                        recordText = Builders.Emptied(recordText);
                    }
                    else
                    {
                        recordText.Append(character);
                    }
                }
            }

            yield return tooLarge
                ? new RecordFileEntry
                {
                    Line = startedAt,
                    Fault = RecordFileFault.RecordTooLarge,
                }
                : JsonRecord.Of(recordText.ToString(), startedAt);

            // When input ends inside an element, that element is still reported first, followed by
            // the unclosed-list fault.
            if (next < 0)
            {
                yield return new RecordFileEntry
                {
                    Line = text.Line,
                    Fault = RecordFileFault.UnclosedList,
                };

                yield break;
            }

            if (next == ']')
            {
                yield break;
            }
        }
    }
}

internal static class JsonRecord
{
    /// <summary>
    /// Only JsonException becomes an InvalidJson fault carrying its message; other exceptions
    /// propagate to the caller.
    /// </summary>
    public static RecordFileEntry Of(string text, int line)
    {
        try
        {
            return new RecordFileEntry
            {
                Line = line,
                Record = JsonElement.Parse(text),
            };
        }
        catch (JsonException ex)
        {
            return new RecordFileEntry
            {
                Line = line,
                Fault = RecordFileFault.InvalidJson,
                Detail = ex.Message,
            };
        }
    }
}
