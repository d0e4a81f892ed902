/*
 * Drives the history, editor session and window layout stores directly, without a container, over
 * a temporary data folder that is removed after each test. The helpers build a new store on each
 * call. A second call therefore stands for a restart that sees only what the first left on disk.
 * DataJsonContext supplies the type info for the string history items and the JsonObject session
 * values.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Jalronor.Sdk.Desktop.History;
using Jalronor.Sdk.Desktop.Layout;
using Jalronor.Sdk.Desktop.Preview;
using Jalronor.Sdk.Desktop.Sessions;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.Logging.Abstractions;

namespace Jalronor.Sdk.Desktop.Tests;

[JsonSerializable(typeof(string))]
[JsonSerializable(typeof(JsonObject))]
internal sealed partial class DataJsonContext : JsonSerializerContext;

public sealed class DataTests : IDisposable
{
    /// <summary>
    /// One folder per test instance; xUnit builds a new instance for each test, so tests do not
    /// share files.
    /// </summary>
    readonly TemporaryAppDataFolder _folder = new("data-tests");

    public void Dispose() => _folder.Dispose();

    /// <summary>
    /// Builds a history named "runs" over files in the temporary folder, keeping at most most
    /// entries per scope, 3 unless told otherwise.
    /// </summary>
    ExecutionHistory<string> History(int most = 3) => new("runs", new HistoryOptions<string> { MaxPerScope = most, SearchText = item => item, Key = item => item },
        new HistoryFiles<string>(_folder, "runs", DataJsonContext.Default.String, TimeProvider.System, NullLogger.Instance), TimeProvider.System);

    /// <summary>
    /// The history "runs" keeps its scope files, with the attachments beside them, under
    /// history/runs.
    /// </summary>
    string ScopeFolder => Path.Combine(_folder.Path, "history", "runs");

    [Fact]
    public async Task A_repeated_item_moves_to_the_head_with_one_more_run_and_its_old_attachment_goes()
    {
        var history = History();
        var first = await history.RecordAsync("main", "select 1", new byte[] { 1 }, default);
        await history.RecordAsync("main", "select 2", null, default);

        // Recording "select 1" again finds the same entry by its key. It keeps first.Id, raises
        // Runs to 2 and moves it to the head. It also replaces the [1] attachment with [2, 3], so
        // only one .bin file remains.
        var again = await history.RecordAsync("main", "select 1", new byte[] { 2, 3 }, default);

        Assert.Equal((first.Id, 2), (again.Id, again.Runs));
        // A new History() reads from disk, so this shows the new order was written.
        Assert.Equal(["select 1", "select 2"], (await History().ListAsync("main", null, default)).Entries.Select(e => e.Item));
        Assert.Equal([2, 3], await history.ReadAttachmentAsync("main", first.Id, default));
        Assert.Single(Directory.GetFiles(ScopeFolder, "*.bin", SearchOption.AllDirectories));
    }

    [Fact]
    public async Task Entries_past_the_most_age_out_and_listings_search_and_page()
    {
        var history = History(most: 3);
        foreach (var item in new[] { "alpha", "beta", "Gamma", "delta" })
            await history.RecordAsync("main", item, null, default);
        var handler = new GetHistoryHandler<string>(history);

        // With at most 3, alpha, the oldest of the four, has aged out.
        Assert.Equal(["delta", "Gamma", "beta"], (await handler.HandleAsync(new("main"), default)).Entries.Select(e => e.Item));
        // Search "A" finds all three, though none holds a capital A, so matching ignores case.
        var found = await handler.HandleAsync(new("main", Search: "A"), default);
        Assert.Equal(["delta", "Gamma", "beta"], found.Entries.Select(e => e.Item));
        // "ta" matches delta and beta, so Found is 2. Skip 1 and Take 1 then leave only beta on
        // the page.
        var paged = await handler.HandleAsync(new("main", Search: "ta", Skip: 1, Take: 1), default);
        Assert.Equal((2, "beta"), (paged.Found, Assert.Single(paged.Entries).Item));
        // Days groups the page's entries by day; here one day holds the single entry.
        Assert.Equal("beta", Assert.Single(Assert.Single(paged.Days).Entries).Item);
    }

    [Fact]
    public async Task A_damaged_history_file_is_set_aside_and_reported_until_dismissed_and_clearing_leaves_nothing()
    {
        var history = History();
        await history.RecordAsync("main", "select 1", new byte[] { 1 }, default);
        var file = Directory.GetFiles(ScopeFolder, "*.json").Single();
        // Writing invalid JSON over the scope's only file makes it unreadable.
        File.WriteAllText(file, "{ broken");

        // A new history reads the broken file. It lists nothing and reports a set-aside path
        // containing ".invalid-".
        var damaged = History();
        var listing = await damaged.ListAsync("main", null, default);
        Assert.Empty(listing.Entries);
        Assert.Contains(".invalid-", listing.SetAside);
        // The path is accepted whether it is absolute or relative to the data folder.
        Assert.True(File.Exists(listing.SetAside) || File.Exists(Path.Combine(_folder.Path, listing.SetAside)));
        // Dismissing clears the report, so the next listing answers SetAside as null.
        await new DismissHistorySetAsideHandler(new HistoryByName([damaged])).HandleAsync(new("runs", "main"), default);
        Assert.Null((await damaged.ListAsync("main", null, default)).SetAside);

        await damaged.RecordAsync("main", "select 2", new byte[] { 2 }, default);
        // "RUNS" reaches the history named "runs", so names match regardless of case. Clearing
        // removes the entries and every attachment file.
        await new ClearHistoryHandler(new HistoryByName([damaged])).HandleAsync(new("RUNS", "main"), default);
        Assert.Empty((await History().ListAsync("main", null, default)).Entries);
        Assert.Empty(Directory.GetFiles(ScopeFolder, "*.bin", SearchOption.AllDirectories));
        // An unknown history name is refused with InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => new ClearHistoryHandler(new HistoryByName([damaged])).HandleAsync(new("none", "main"), default));
    }

    /// <summary>
    /// Editor sessions live in editor-sessions.json. A read record is kept only when its Scopes is
    /// not null. A scope with no session answers { "fresh": true }.
    /// </summary>
    EditorSessionsFile<JsonObject> Sessions() => new(
        new DesktopJsonFile<EditorSessionsRecord>(_folder, "editor-sessions.json", EditorSessionsJsonContext.Default.EditorSessionsRecord,
            EditorSessionsRecord.Empty, TimeProvider.System, NullLogger.Instance, record => record.Scopes != null),
        DataJsonContext.Default.JsonObject, new JsonObject { ["fresh"] = true }, null, TimeProvider.System, NullLogger.Instance);

    [Fact]
    public async Task An_editor_session_saved_is_read_back_from_the_file_after_a_restart()
    {
        // The using block disposes the first instance before the restarted one reads the file.
        await using (var sessions = Sessions())
        {
            await new SaveEditorSessionHandler<JsonObject>(sessions).HandleAsync(new("main", new JsonObject { ["tab"] = "a.sql" }), default);
            await new SaveEditorSessionHandler<JsonObject>(sessions).HandleAsync(new("other", new JsonObject { ["tab"] = "b.sql" }), default);
            await new ForgetEditorSessionHandler(sessions).HandleAsync(new("other"), default);
        }

        var restarted = Sessions();
        Assert.Equal("a.sql", (string)(await new GetEditorSessionHandler<JsonObject>(restarted).HandleAsync(new("main"), default))!["tab"]!);
        // "other" was forgotten before the restart, so it answers the fresh default rather than
        // b.sql.
        Assert.True((bool)(await new GetEditorSessionHandler<JsonObject>(restarted).HandleAsync(new("other"), default))!["fresh"]!);
    }

    /// <summary>
    /// Declared defaults: explorer on the left at 250 and open; output at the bottom at 200.
    /// </summary>
    static readonly WindowArrangement Declared = new WindowLayoutDefaults()
        .ToolWindow("explorer", new ToolWindowPosition { Side = ToolWindowSide.Left, Size = 250, IsOpen = true })
        .ToolWindow("output", new ToolWindowPosition { Side = ToolWindowSide.Bottom, Size = 200 })
        .ToArrangement();

    /// <summary>
    /// The file's default record is the declared arrangement written out.
    /// WindowLayoutRecords.Accepts decides whether a record read from disk is kept.
    /// </summary>
    WindowArrangementFile Layout() => new(
        new DesktopJsonFile<WindowLayoutRecord>(_folder, "window-layout.json", WindowLayoutJsonContext.Default.WindowLayoutRecord,
            WindowLayoutRecords.Write(WindowArrangements.Of(Declared, null)), TimeProvider.System, NullLogger.Instance, WindowLayoutRecords.Accepts),
        Declared, null, WindowLayoutRecords.Scope, TimeProvider.System, NullLogger.Instance);

    [Fact]
    public async Task A_window_arrangement_saved_is_written_and_read_back_and_a_damaged_file_is_set_aside()
    {
        // Changes four kinds of layout state at once: a size, a tool window mode, a column width
        // and a split. The round trip below must then keep all of them.
        var saved = Declared.Resized("explorer", 320).InMode("output", ToolWindowMode.Floating).WithColumnWidth("grid", "name", 140).WithSplit("editor", 0.4);
        await using (var layout = Layout())
            await new SaveWindowArrangementHandler(layout).HandleAsync(new("main", saved), default);

        var path = Path.Combine(_folder.Path, "window-layout.json");
        // Reads the raw JSON to check that the mode is written by name, as "Floating", under
        // scopes.main.toolWindows.output.
        Assert.Equal("Floating", (string)JsonNode.Parse(File.ReadAllText(path))!["scopes"]!["main"]!["toolWindows"]!["output"]!["mode"]!);
        var read = await new GetWindowArrangementHandler(Layout()).HandleAsync(new("main"), default);
        Assert.Equal(saved, read);
        Assert.Equal(140, read.ColumnWidthOf("grid", "name"));

        // This file parses but has an empty scopes object. It is set aside as
        // window-layout.invalid-*.json, and "main" falls back to the declared arrangement.
        File.WriteAllText(path, "{\"scopes\":{}}");
        Assert.Equal(Declared, await new GetWindowArrangementHandler(Layout()).HandleAsync(new("main"), default));
        Assert.Single(Directory.GetFiles(_folder.Path, "window-layout.invalid-*.json"));
    }
}
