/*
 * Runs the history, editor session and window layout features end to end through the dispatcher of
 * a composed console app. Each test runs twice: once over files in the app data folder, once in
 * memory. Commands change the data and queries check it. The file runs also corrupt or read the
 * files themselves.
 */
using System.Text.Json.Nodes;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.History;
using Jalronor.Sdk.Desktop.Layout;
using Jalronor.Sdk.Desktop.Sessions;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Tests;

public sealed class DataJobTests
{
    /// <summary>
    /// Shared options: at most 10 entries a scope, and both the search text and the key are the
    /// item string itself.
    /// </summary>
    static readonly HistoryOptions<string> Runs = new() { MaxPerScope = 10, SearchText = item => item, Key = item => item };

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task A_history_records_lists_reads_forgets_clears_and_dismisses(bool onFile)
    {
        // The discard turns the conditional into a statement. Either branch registers a history
        // named "runs"; the file branch also needs the string type info to write items.
        await using var app = ComposedApp.OnConsole(services => _ = onFile
            ? services.AddDesktopHistory("runs", Runs, DataJsonContext.Default.String)
            : services.AddInMemoryDesktopHistory("runs", Runs));
        var d = app.Dispatcher;

        var first = await d.SendAsync(new RecordHistory<string>("main", "select 1", [1, 2, 3]));
        var second = await d.SendAsync(new RecordHistory<string>("main", "select 2"));
        // Newest first: the second record heads the list.
        Assert.Equal(["select 2", "select 1"], (await d.QueryAsync(new GetHistory<string>("main"))).Entries.Select(e => e.Item));
        Assert.Equal("select 1", (await d.QueryAsync(new GetHistoryEntry<string>("main", first.Id))).Item);
        // Offset 1 skips the first byte of the attachment [1, 2, 3], leaving [2, 3].
        Assert.Equal([2, 3], await d.QueryAsync(new GetHistoryAttachment("runs", "main", first.Id, Offset: 1)));
        Assert.False(second.HasAttachment);
        // An entry recorded without an attachment answers null here, not an empty array.
        Assert.Null(await d.QueryAsync(new GetHistoryAttachment("runs", "main", second.Id)));
        // A scope holding a space is refused, and the exception names the "scope" parameter.
        Assert.Equal("scope", (await Assert.ThrowsAsync<ArgumentException>(() => d.SendAsync(new RecordHistory<string>("bad scope", "x")))).ParamName);

        await d.SendAsync(new ForgetHistoryEntry("runs", "main", second.Id));
        Assert.Null(await d.QueryAsync(new GetHistoryEntry<string>("main", second.Id)));
        await d.SendAsync(new ClearHistory("runs", "main"));
        Assert.Empty((await d.QueryAsync(new GetHistory<string>("main"))).Entries);
        await d.SendAsync(new RecordHistory<string>("other", "select 3"));
        await d.SendAsync(new ForgetHistoryScope("runs", "other"));
        Assert.Empty((await d.QueryAsync(new GetHistory<string>("other"))).Entries);

        if (onFile)
        {
            await d.SendAsync(new RecordHistory<string>("damaged", "select 4"));
            // Overwrites the damaged scope's file with invalid JSON, so the next reader finds it
            // unreadable.
            File.WriteAllText(Directory.GetFiles(Path.Combine(app.DataPath, "history", "runs"), "damaged*.json").Single(), "{ broken");
            // A second app shares the first one's IAppDataFolder instance, so it reads the same
            // folder from scratch and meets the broken file.
            await using var again = new ComposedApp(services => services.AddSingleton(app.Get<Jalronor.Sdk.Desktop.Storage.IAppDataFolder>())
                .AddDesktopHistory("runs", Runs, DataJsonContext.Default.String));
            Assert.NotNull((await again.Dispatcher.QueryAsync(new GetHistory<string>("damaged"))).SetAside);
            await again.Dispatcher.SendAsync(new DismissHistorySetAside("runs", "damaged"));
            Assert.Null((await again.Dispatcher.QueryAsync(new GetHistory<string>("damaged"))).SetAside);
        }
        else
        {
            // In memory there is no file to set aside, so dismissing is only checked not to throw.
            await d.SendAsync(new DismissHistorySetAside("runs", "main"));
        }

        // A history name that was never registered is refused with InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => d.SendAsync(new ClearHistory("none", "main")));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Editor_sessions_are_saved_got_and_forgotten(bool onFile)
    {
        // The fresh object is what a scope with no saved session answers, as the check after
        // forgetting shows.
        var fresh = new JsonObject { ["fresh"] = true };
        await using var app = ComposedApp.OnConsole(services => _ = onFile
            ? services.AddDesktopEditorSessions(DataJsonContext.Default.JsonObject, fresh)
            : services.AddInMemoryDesktopEditorSessions(fresh));
        var d = app.Dispatcher;

        await d.SendAsync(new SaveEditorSession<JsonObject>("main", new JsonObject { ["tab"] = "a.sql" }));
        Assert.Equal("a.sql", (string)(await d.QueryAsync(new GetEditorSession<JsonObject>("main")))["tab"]!);
        await d.SendAsync(new ForgetEditorSession("main"));

        Assert.True((bool)(await d.QueryAsync(new GetEditorSession<JsonObject>("main")))["fresh"]!);
        // A null scope fails on the query as a whole, so ParamName is "query", not "scope".
        Assert.Equal("query", (await Assert.ThrowsAsync<ArgumentNullException>(() => d.QueryAsync(new GetEditorSession<JsonObject>(null!)))).ParamName);
    }

    /// <summary>
    /// Explorer and outline both sit on the left, with outline second through Order 1 and starting
    /// closed. Terminal sits at the bottom, and both explorer and terminal start open.
    /// </summary>
    static void Declare(WindowLayoutDefaults layout) => layout
        .ToolWindow("explorer", new ToolWindowPosition { Side = ToolWindowSide.Left, Size = 250, IsOpen = true })
        .ToolWindow("outline", new ToolWindowPosition { Side = ToolWindowSide.Left, Order = 1, Size = 250 })
        .ToolWindow("terminal", new ToolWindowPosition { Side = ToolWindowSide.Bottom, Size = 200, IsOpen = true });

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task A_window_arrangement_is_saved_got_and_forgotten(bool onFile)
    {
        await using var app = ComposedApp.OnConsole(services => _ = onFile
            ? services.AddDesktopWindowLayout(Declare)
            : services.AddInMemoryDesktopWindowLayout(Declare));
        var d = app.Dispatcher;
        var declared = await d.QueryAsync(new GetWindowArrangement("main"));

        // Splitting terminal with explorer gives each a share of 0.5 and leaves outline closed, as
        // the next assert reads back.
        await d.SendAsync(new SaveWindowArrangement("split", declared.SplitWith("terminal", "explorer")));
        var split = await d.QueryAsync(new GetWindowArrangement("split"));
        Assert.Equal((false, 0.5, 0.5), (split.PositionOf("outline").IsOpen, split.PositionOf("explorer").Share, split.PositionOf("terminal").Share));
        await d.SendAsync(new SaveWindowArrangement("main", declared.Resized("explorer", 320)));
        Assert.Equal(320, (await d.QueryAsync(new GetWindowArrangement("main"))).PositionOf("explorer").Size);
        await d.SendAsync(new ForgetWindowArrangement("main"));
        // After "main" is forgotten, the unsaved scope "other" still answers explorer at 320, the
        // size last saved, not the declared 250.
        Assert.Equal(320, (await d.QueryAsync(new GetWindowArrangement("other"))).PositionOf("explorer").Size);
        await Assert.ThrowsAnyAsync<ArgumentException>(() => d.SendAsync(new SaveWindowArrangement("main", null!)));

        if (onFile)
        {
            // Flushes the pending writes first, so the saved size has reached window-layout.json
            // before the file is read.
            await app.Get<Jalronor.Sdk.Desktop.Storage.IDesktopPendingWrites>().FlushAsync(default);
            Assert.Contains("320", File.ReadAllText(Path.Combine(app.DataPath, "window-layout.json")));
        }
    }
}
