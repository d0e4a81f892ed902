/*
 * Splits text into lines at '\n' and turns each non-blank line into a parsed JSON record or a
 * fault entry, tagged with the line it began on. A line longer than the limit is read to its end
 * without being kept and is reported as too large instead of parsed.
 */
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace Jalronor.Sdk.Desktop.Records;

internal static class JsonLines
{
    public static async IAsyncEnumerable<RecordFileEntry> ReadAsync(
        RecordFileText text,
        int most,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var line = new StringBuilder();

        while (true)
        {
            // Captured before reading, so each entry reports the line the record started on.
            var startedAt = text.Line;
            line = Builders.Emptied(line);

            var tooLarge = false;
            var next = -1;

            while (true)
            {
                next = await text.ReadAsync(cancellationToken).ConfigureAwait(false);

                if (next < 0 || next == '\n')
                {
                    break;
                }

                if (tooLarge)
                {
                    continue;
                }

                // At most 'most' characters are kept, plus one trailing '\r' that is trimmed
                // below; with most 3, "abc\r" passes as "abc" but "abcd" is too large when 'd'
                // arrives.
                if (line.Length > most || (line.Length == most && next != '\r'))
                {
                    tooLarge = true;
                    line = Builders.Emptied(line);
                }
                else
                {
                    line.Append((char)next);
                }
            }

            if (tooLarge)
            {
                yield return new RecordFileEntry
                {
                    Line = startedAt,
                    Fault = RecordFileFault.RecordTooLarge,
                };
            }
            else
            {
                var content = line.ToString().TrimEnd('\r');

                // Blank or whitespace-only lines yield nothing, and this includes the empty tail
                // after a final '\n'.
                if (string.IsNullOrWhiteSpace(content))
                {
                    if (next < 0)
                    {
                        yield break;
                    }

                    continue;
                }

                yield return JsonRecord.Of(content, startedAt);
            }

            if (next < 0)
            {
                yield break;
            }
        }
    }
}
