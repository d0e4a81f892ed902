/*
 * Checks the record file writer and reader across CSV, JSON and JSON Lines. Writer is one shared
 * RecordFileWriter for Row with two columns and formula neutralizing on, and Rows feeds it an
 * async stream. Round-trip tests write into a MemoryStream, rewind and read back. Other tests feed
 * hand-made text to see each fault the reader reports, and one cancels a write while a record is
 * still pending.
 */
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json.Serialization;
using Jalronor.Sdk.Desktop.Records;

namespace Jalronor.Sdk.Desktop.Tests;

public sealed record Row(string Name, int Age);

[JsonSerializable(typeof(Row))]
internal sealed partial class RowJsonContext : JsonSerializerContext;

public sealed class RecordFileTests
{
    /// <summary>
    /// Columns give the CSV header and cell text in order. The JSON formats go through TypeInfo, so
    /// their property names come from Row, such as "Name".
    /// </summary>
    static readonly RecordFileWriter<Row> Writer = new()
    {
        TypeInfo = RowJsonContext.Default.Row,
        Columns = [new() { Name = "name", Value = r => r.Name }, new() { Name = "age", Value = r => r.Age.ToString() }],
        NeutralizesFormulas = true,
    };

    static async IAsyncEnumerable<Row> Rows(params Row[] rows)
    {
        foreach (var row in rows)
        {
            // Yielding makes each item arrive asynchronously, so the writer is run against a truly
            // async source.
            await Task.Yield();
            yield return row;
        }
    }

    static MemoryStream Text(string text) => new(Encoding.UTF8.GetBytes(text));

    [Theory]
    [InlineData(RecordFileFormat.Csv)]
    [InlineData(RecordFileFormat.Json)]
    [InlineData(RecordFileFormat.JsonLines)]
    public async Task A_written_file_reads_back_in_its_format(RecordFileFormat format)
    {
        var stream = new MemoryStream();
        // The first name starts with "=" and holds a comma and quotes. In CSV it reads back
        // prefixed with an apostrophe, with the comma and quotes intact.
        var writing = await Writer.WriteAsync(stream, format, Rows(new("=ann, \"a\"", 3), new("bob", 4)), null, CancellationToken.None);
        Assert.Equal(new RecordFileWriting { Written = 2, Stopped = false }, writing);

        stream.Position = 0;
        // Rewinding is needed because the writer leaves the position at the end of the stream.
        var entries = await RecordFileReader.ReadAsync(stream, format, CancellationToken.None).ToListAsync();

        Assert.Equal(2, entries.Count);
        Assert.All(entries, e => Assert.Null(e.Fault));
        if (format == RecordFileFormat.Csv)
        {
            Assert.Equal(["name", "age"], entries[0].Header!);
            Assert.Equal(["'=ann, \"a\"", "3"], entries[0].Cells!);
        }
        else
        {
            Assert.Equal("bob", entries[1].Record!.Value.GetProperty("Name").GetString());
        }
    }

    [Fact]
    public async Task The_reader_reports_the_faults_of_each_format()
    {
        var csv = await RecordFileReader.PreviewAsync(Text("name;age\nann;3\nbob;4;5\n"), RecordFileFormat.Csv, 10, CancellationToken.None);
        Assert.Equal(RecordFileDelimiter.Semicolon, csv.Delimiter);
        Assert.Equal((RecordFileFault.CellCountMismatch, 3), (csv.Entries[1].Fault!.Value, csv.Entries[1].Line));

        var quote = await RecordFileReader.ReadAsync(Text("a,b\n1,\"x\n"), RecordFileFormat.Csv, CancellationToken.None).ToListAsync();
        Assert.Equal(RecordFileFault.UnclosedQuote, quote.Last().Fault);
        var header = await RecordFileReader.ReadAsync(Text("\"a,b\n1,2\n"), RecordFileFormat.Csv, CancellationToken.None).ToListAsync();
        Assert.Equal((RecordFileFault.UnclosedQuote, 1), (Assert.Single(header).Fault!.Value, header[0].Line));

        // Each JSON Lines line is judged alone: a bare number is valid, and "{bad}" gets
        // InvalidJson without spoiling the earlier lines.
        var lines = await RecordFileReader.ReadAsync(Text("{\"a\":1}\n2\n{bad}\n"), RecordFileFormat.JsonLines, CancellationToken.None).ToListAsync();
        Assert.Equal([null, null, RecordFileFault.InvalidJson], lines.Select(e => e.Fault));

        var list = await RecordFileReader.ReadAsync(Text("[1,2"), RecordFileFormat.Json, CancellationToken.None).ToListAsync();
        Assert.Equal(RecordFileFault.UnclosedList, list.Last().Fault);

        // An undefined format throws at the call itself, since the result is never enumerated
        // here.
        Assert.Throws<ArgumentOutOfRangeException>(() => RecordFileReader.ReadAsync(Text(""), (RecordFileFormat)99, CancellationToken.None));
    }

    [Fact]
    public async Task A_stop_while_a_record_is_coming_disposes_the_source_once_it_has_come()
    {
        // coming holds back the second record, and disposed is set when the source's finally block
        // runs.
        var coming = new TaskCompletionSource();
        var disposed = new TaskCompletionSource();
        using var stopping = new CancellationTokenSource();

        async IAsyncEnumerable<Row> Slow([EnumeratorCancellation] CancellationToken _ = default)
        {
            try
            {
                yield return new("ann", 3);
                // The token is cancelled after the first record is handed over, so the stop
                // arrives while the writer waits for the next one.
                stopping.Cancel();
                await coming.Task;
                yield return new("bob", 4);
            }
            finally
            {
                disposed.SetResult();
            }
        }

        // WriteAsync returns with one written and Stopped true while the second record is still
        // held. Releasing it afterwards lets the source reach its finally, and the test waits up
        // to five seconds for that.
        var writing = await Writer.WriteAsync(new MemoryStream(), RecordFileFormat.Json, Slow(), null, stopping.Token);
        coming.SetResult();

        Assert.Equal(new RecordFileWriting { Written = 1, Stopped = true }, writing);
        await disposed.Task.WaitAsync(TimeSpan.FromSeconds(5));
    }
}
