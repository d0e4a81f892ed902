using System.Buffers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace Jalronor.Sdk.Desktop.Records;

/// <summary>
/// Writes files of records: a JSON document or its trailer-less form, or a CSV per
/// <see cref="RecordFileColumn{T}">columns</see>.
/// </summary>
/// <remarks>
/// Each yielded record is written at once, so the memory held does not grow with the number of
/// records. Every formula-starting CSV cell is prefixed when output is configured to neutralize them.
/// </remarks>
/// <exception cref="InvalidOperationException">
/// A CSV is asked of without a column.
/// </exception>
/// <exception cref="ArgumentOutOfRangeException">
/// A format is asked of that is not one.
/// </exception>
public sealed record RecordFileWriter<T>
{
    /// <summary>
    /// The minimum interval at which progress is reported.
    /// </summary>
    public static readonly TimeSpan ProgressInterval = TimeSpan.FromMilliseconds(100);

    /// <summary>
    /// The buffer is flushed once it holds at least this many bytes. One record can push it past
    /// the threshold, which is why its capacity starts at twice this.
    /// </summary>
    const int FlushAt = 32 * 1024;

    /// <summary>
    /// The UTF-8 byte-order mark, written only before a CSV's header.
    /// </summary>
    static readonly byte[] ByteOrderMark = [0xEF, 0xBB, 0xBF];
    /// <summary>
    /// A cell holding any of these is quoted, with its own quotes doubled. The separator is always
    /// a comma.
    /// </summary>
    static readonly SearchValues<char> Escaped = SearchValues.Create("\",\r\n");
    /// <summary>
    /// A cell starting with one of these is prefixed with an apostrophe when neutralizing. Tab and
    /// '\r' are included along with the operators.
    /// </summary>
    static readonly SearchValues<char> FormulaStarts = SearchValues.Create("=+-@\t\r");

    /// <summary>
    /// Gets the type information the records are written by in a JSON.
    /// </summary>
    /// <returns>
    /// The type information the records are written by in a JSON.
    /// </returns>
    public required JsonTypeInfo<T> TypeInfo { get; init; }

    /// <summary>
    /// Gets the columns a CSV is written in, in that order, or none where none are given.
    /// </summary>
    /// <returns>
    /// The columns a CSV is written in, in that order, or none where none are given.
    /// </returns>
    public IReadOnlyList<RecordFileColumn<T>> Columns { get; init; } = [];

    /// <summary>
    /// Gets a value indicating whether a formula-starting CSV cell is prefixed so it is not run.
    /// </summary>
    /// <returns>
    /// A value indicating whether a formula-starting CSV cell is prefixed so it is not run.
    /// </returns>
    public bool NeutralizesFormulas { get; init; }

    /// <summary>
    /// The clock the interval of a report is measured against: the system's, or a fake one's.
    /// </summary>
    /// <returns>
    /// The clock the interval of a report is measured against: the system's, or a fake one's.
    /// </returns>
    public TimeProvider Clock { get; init; } = TimeProvider.System;

    /// <summary>
    /// Writes the records into <paramref name="destination"/>, reported through
    /// <paramref name="progress"/> as they are written, stopping once <paramref name="stopping"/>
    /// is cancelled.
    /// </summary>
    /// <param name="destination">The stream the file is written into.</param>
    /// <param name="format">Whether a CSV or the JSON forms are written.</param>
    /// <param name="records">
    /// The records to write; their enumeration is given the token <paramref name="stopping"/>.
    /// </param>
    /// <param name="progress">The records written are reported through, or <see langword="null"/>.</param>
    /// <param name="stopping">
    /// The token the writing stops on, between records; a record still being produced when it is
    /// cancelled is taken as never produced rather than waited out.
    /// </param>
    /// <returns>The records written and whether the writing was stopped by <paramref name="stopping"/>.</returns>
    public async Task<RecordFileWriting> WriteAsync(Stream destination, RecordFileFormat format, IAsyncEnumerable<T> records, IProgress<int>? progress, CancellationToken stopping)
    {
        ArgumentNullException.ThrowIfNull(destination, nameof(destination));
        ArgumentNullException.ThrowIfNull(records, nameof(records));

        if (!Enum.IsDefined(format))
        {
            throw new ArgumentOutOfRangeException(nameof(format), format, "Not a format of a file of records.");
        }

        // Checked before anything is buffered, so a refused CSV leaves the destination untouched.
        if (format == RecordFileFormat.Csv && Columns.Count == 0)
        {
            throw new InvalidOperationException("A CSV is written through its columns, and the writer was given none.");
        }

        var buffer = new ArrayBufferWriter<byte>(2 * FlushAt);
        // The JSON writer writes into the same buffer as the separators, so both land in order.
        // Its encoder matches the serializer's options.
        await using var writer = new Utf8JsonWriter(buffer, new() { Encoder = TypeInfo.Options.Encoder });

        var written = 0;
        var told = 0;
        var toldAt = Clock.GetTimestamp();
        var stopped = false;

        WriteOpening(buffer, format);

        var enumerator = records.GetAsyncEnumerator(stopping);

        // The task of a record still coming when stopping overtook it, or null where the
        // enumerator is disposed in place: its enumerator cannot be disposed while it is coming.
        Task<bool>? abandoned = null;

        try
        {
            while (true)
            {
                if (stopping.IsCancellationRequested)
                {
                    stopped = true;

                    break;
                }

                // A record already produced is taken at once, without a flush in between.
                var next = enumerator.MoveNextAsync();
                bool moved;

                if (next.IsCompleted)
                {
                    moved = await next;
                }
                else
                {
                    // The next record is still being produced: what is written so far is flushed
                    // first, so it stays in the file if stopping overtakes the production.
                    await FlushAsync(destination, buffer);

                    var pending = next.AsTask();

                    try
                    {
                        // WaitAsync only stops the waiting; the MoveNextAsync itself keeps
                        // running, which is why it is kept as abandoned.
                        moved = await pending.WaitAsync(stopping);
                    }
                    catch (OperationCanceledException) when (stopping.IsCancellationRequested)
                    {
                        abandoned = pending;
                        stopped = true;

                        break;
                    }
                }

                if (!moved)
                {
                    break;
                }

                // The count before this record decides whether a JSON separator comes first.
                WriteRecord(buffer, writer, format, enumerator.Current, written);

                written++;

                if (buffer.WrittenCount >= FlushAt)
                {
                    await FlushAsync(destination, buffer);
                }

                var now = Clock.GetTimestamp();

                // The first record is always reported. After that, a report is made only when at
                // least ProgressInterval has passed since the last one.
                if (progress is not null && (written == 1 || Clock.GetElapsedTime(toldAt, now) >= ProgressInterval))
                {
                    progress.Report(written);

                    told = written;
                    toldAt = now;
                }
            }
        }
        catch (OperationCanceledException) when (stopping.IsCancellationRequested)
        {
            // Only a cancellation with stopping set counts as a stop. Any other exception skips
            // the closing below and propagates.
            stopped = true;
        }
        finally
        {
            // Disposal is awaited only when no MoveNextAsync is outstanding.
            if (abandoned is null)
            {
                await enumerator.DisposeAsync();
            }
            else
            {
                // The overtaken record is still coming, so the enumerator is disposed once it has
                // come, and that is not awaited here so the stop is not held up by it.
                _ = DisposeOnceAsync(abandoned, enumerator);
            }
        }

        // The closing is written on a stop as well, so a JSON file is still a whole array of the
        // records written.
        WriteClosing(buffer, format, written);
        await FlushAsync(destination, buffer);
        // Not cancellable, so the bytes of a stopped writing still reach the stream.
        await destination.FlushAsync(CancellationToken.None);

        // The final count is reported unless the last report already carried it. With no records
        // written, nothing is reported at all.
        if (progress is not null && told != written)
        {
            progress.Report(written);
        }

        return new() { Written = written, Stopped = stopped };
    }

    static async Task DisposeOnceAsync(Task<bool> pending, IAsyncEnumerator<T> enumerator)
    {
        // A fault or cancellation of the overtaken record is dropped, since no one reads it.
        await ((Task)pending).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);

        // Nothing awaits this disposal, so whatever it ends in is swallowed rather than
        // left unobserved.
        Task disposing;

        try
        {
            // A DisposeAsync that throws before returning is turned into a task, so it is
            // swallowed the same way.
            disposing = enumerator.DisposeAsync().AsTask();
        }
        catch (Exception exception)
        {
            disposing = Task.FromException(exception);
        }

        await disposing.ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
    }

    static async Task FlushAsync(Stream destination, ArrayBufferWriter<byte> buffer)
    {
        // An empty buffer makes no write call on the destination.
        if (buffer.WrittenCount == 0)
        {
            return;
        }

        // The write is never cancelled, so a stop does not leave a record half written.
        await destination.WriteAsync(buffer.WrittenMemory, CancellationToken.None);

        // Capacity is kept, so later records reuse the same memory.
        buffer.ResetWrittenCount();
    }

    void WriteOpening(ArrayBufferWriter<byte> buffer, RecordFileFormat format)
    {
        switch (format)
        {
            case RecordFileFormat.Json:

                buffer.Write("[\n"u8);
                break;

            case RecordFileFormat.Csv:

                // A byte-order mark before the header is what gets a spreadsheet to read the
                // text as the UTF-8 it is rather than as its own code page.
                buffer.Write(ByteOrderMark);
                // The header is never neutralized, whatever NeutralizesFormulas says.
                WriteLine(buffer, Columns.Select(column => column.Name), neutralizing: false);
                break;
        }
    }

    void WriteRecord(ArrayBufferWriter<byte> buffer, Utf8JsonWriter writer, RecordFileFormat format, T record, int before)
    {
        if (format == RecordFileFormat.Csv)
        {
            WriteLine(buffer, Columns.Select(column => column.Value(record)), NeutralizesFormulas);

            return;
        }

        // Every record but the first is preceded by ",\n".
        if (format == RecordFileFormat.Json && before > 0)
        {
            buffer.Write(",\n"u8);
        }

        // Each record is a new top-level value, and the writer would refuse a second one without a
        // reset.
        writer.Reset();

        JsonSerializer.Serialize(writer, record, TypeInfo);

        // The record's bytes must be in the buffer before the newline or the next separator is
        // written after them.
        writer.Flush();

        if (format == RecordFileFormat.JsonLines)
        {
            buffer.Write("\n"u8);
        }
    }

    static void WriteClosing(ArrayBufferWriter<byte> buffer, RecordFileFormat format, int written)
    {
        if (format != RecordFileFormat.Json)
        {
            return;
        }

        // No records gives "[\n]\n". With records, the last one is followed by "\n]\n".
        buffer.Write(written > 0 ? "\n]\n"u8 : "]\n"u8);
    }

    static void WriteLine(ArrayBufferWriter<byte> buffer, IEnumerable<string?> cells, bool neutralizing)
    {
        var first = true;

        foreach (var cell in cells)
        {
            if (!first)
            {
                buffer.Write(","u8);
            }

            first = false;

            var value = cell ?? string.Empty;

            // The apostrophe goes on before the quoting test: "=1+2" becomes '=1+2, and "-5"
            // becomes '-5 as well.
            if (neutralizing && value.Length > 0 && FormulaStarts.Contains(value[0]))
            {
                value = "'" + value;
            }

            if (value.AsSpan().ContainsAny(Escaped))
            {
                buffer.Write("\""u8);

                // For example, a"b is written as "a""b".
                Encoding.UTF8.GetBytes(value.Replace("\"", "\"\"", StringComparison.Ordinal).AsSpan(), buffer);

                buffer.Write("\""u8);
            }
            else
            {
                Encoding.UTF8.GetBytes(value.AsSpan(), buffer);
            }
        }

        // Every line ends in CRLF, including the header and the last record.
        buffer.Write("\r\n"u8);
    }
}
