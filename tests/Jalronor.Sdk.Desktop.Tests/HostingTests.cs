/*
 * Test doubles and tests for desktop hosting: close guards and relaunch, the update offer, console
 * file dialogs and the main-thread stall watch. RecordingConsoleProcess and RecordingLogger
 * capture output and exit codes so that nothing is printed and the test host does not end. Feed
 * serves an in-memory set of files over loopback HTTP, so update checks go through a real
 * HttpClient and a real manifest read. Tests that replace process-wide state, such as Console.In
 * or the current SynchronizationContext, put it back in a finally block because other tests share
 * it.
 */
using System.Collections.Concurrent;
using Jalronor.Sdk.Desktop.Console;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Links;
using Jalronor.Sdk.Desktop.Preview;
using Jalronor.Sdk.Desktop.Updates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace Jalronor.Sdk.Desktop.Tests;

/// <summary>Records what the process was asked, instead of ending the test host.</summary>
public sealed class RecordingConsoleProcess : IConsoleProcess
{
    public List<string> Lines { get; } = [];
    /// <summary>
    /// Null until Exit is called. A later call overwrites the earlier code.
    /// </summary>
    public int? ExitCode { get; private set; }
    public void WriteLine(string line) => Lines.Add(line);
    public void Exit(int exitCode) => ExitCode = exitCode;
}

/// <summary>Keeps what is logged.</summary>
public sealed class RecordingLogger<T> : ILogger<T>
{
    /// <summary>
    /// A concurrent queue lets entries logged on another thread be added while a test reads them.
    /// </summary>
    public ConcurrentQueue<(LogLevel Level, string Message)> Entries { get; } = new();
    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
    /// <summary>
    /// Every level is reported as enabled, so Debug entries are recorded too.
    /// </summary>
    public bool IsEnabled(LogLevel logLevel) => true;
    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) =>
        Entries.Enqueue((logLevel, formatter(state, exception)));
}

/// <summary>Serves an update feed on 127.0.0.1 port 0.</summary>
public sealed class Feed : IAsyncDisposable
{
    readonly WebApplication _web;
    public ConcurrentDictionary<string, string> Files { get; } = new();
    public string Root { get; }

    Feed(WebApplication web)
    {
        _web = web;
        // The constructor is only reached after StartAsync, so the first URL carries the port that
        // was actually bound for port 0.
        Root = web.Urls.First() + "/feed/";
    }

    public static async Task<Feed> StartAsync()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        // Keeps server logs out of test output.
        builder.Logging.ClearProviders();
        var web = builder.Build();
        // The handler reads feed through the closure, which is assigned when StartAsync returns.
        // The {**path} catch-all keeps the slashes, so a request for "macos/beta/manifest.json"
        // looks up that exact key.
        Feed? feed = null;
        web.MapGet("/feed/{**path}", (string path) => feed!.Files.TryGetValue(path, out var text) ? Results.Text(text) : Results.NotFound());
        await web.StartAsync();
        return feed = new Feed(web);
    }

    /// <summary>
    /// Disposing the web application stops the server.
    /// </summary>
    public async ValueTask DisposeAsync() => await _web.DisposeAsync();
}

public sealed class HostingTests
{
    [Fact]
    public async Task A_refusing_close_guard_stops_a_close_a_quit_and_a_relaunch_until_it_is_lifted()
    {
        var ended = 0;
        var relaunched = 0;
        var asked = new List<DesktopEnding>();
        // The root guard set. Its callback counts real endings, so the counter stays at zero while
        // a guard refuses.
        var guards = new DesktopCloseGuards(() => ended++, NullLogger.Instance);
        var relaunch = new DesktopRelaunch { Guards = guards, Relaunch = () => relaunched++ };
        // A second guard set that is included in the root, so a guard added here is consulted by
        // the root's close, quit and relaunch.
        var window = new DesktopCloseGuards(() => { }, NullLogger.Instance);
        using var included = guards.Include(window);
        // The guard notes which kind of ending it was asked about and always refuses.
        var guard = window.AddCloseGuard((ending, _) => { asked.Add(ending); return Task.FromResult(false); });

        Assert.False(await guards.RequestCloseAsync(default));
        // Quit returns nothing, but the asked list shows that the guard was still consulted.
        guards.Quit();
        Assert.False(await relaunch.RequestRelaunchAsync(default));
        Assert.Equal([DesktopEnding.Close, DesktopEnding.Quit, DesktopEnding.Relaunch], asked);
        Assert.Equal((0, 0), (ended, relaunched));

        // Disposing the guard's handle removes it. HasGuards turns false even though the window
        // set is still included.
        guard.Dispose();
        Assert.False(guards.HasGuards);
        Assert.True(await relaunch.RequestRelaunchAsync(default));
        Assert.True(await guards.RequestCloseAsync(default));
        // The two endings come from the relaunch and the close after the guard is gone. The
        // earlier refused quit added none.
        Assert.Equal((2, 1), (ended, relaunched));
    }

    /// <summary>
    /// Builds a fresh offer wired to the served feed with a real HttpClient factory. The channel
    /// passed in chooses which manifest is read.
    /// </summary>
    static DesktopUpdateOffer Offer(Feed feed, string version, DesktopUpdateChannel channel, IExternalLinks links)
    {
        var options = Options.Create(new DesktopUpdatesOptions { Feed = new Uri(feed.Root), CurrentVersion = version, Channel = channel });
        var clients = new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
        var updates = new ManifestDesktopUpdates(clients, options, NullLogger<ManifestDesktopUpdates>.Instance, new ConfiguredDesktopUpdateChannel(options));
        return new DesktopUpdateOffer(updates, links, options, TimeProvider.System, NullLogger<DesktopUpdateOffer>.Instance);
    }

    [Fact]
    public async Task The_update_offer_reads_the_served_feed_its_policy_and_its_channel()
    {
        await using var feed = await Feed.StartAsync();
        var links = new ConsoleExternalLinks(new RecordingConsoleProcess());
        // Keys are paths relative to Root, in the form the updater requests them. The beta
        // manifest sits under its own channel folder.
        feed.Files["macos/manifest.json"] = "{\"version\":\"1.5.0\",\"url\":\"https://example.invalid/app-1.5.0.dmg\",\"notes\":\"New\"}";
        feed.Files["macos/beta/manifest.json"] = "{\"version\":\"1.6.0-beta.1\",\"url\":\"https://example.invalid/beta.dmg\"}";
        feed.Files["policy.json"] = "{\"minimumVersion\":\"1.4.1\"}";

        // 1.4.0 is below the policy's minimumVersion of 1.4.1, so 1.5.0 is offered as mandatory.
        var mandatory = await Offer(feed, "1.4.0", DesktopUpdateChannel.Stable, links).CheckNowAsync(default);
        Assert.Equal((DesktopUpdateCheckOutcome.Available, "1.5.0", true), (mandatory.Outcome, mandatory.Update!.Version, mandatory.Update.Mandatory));

        // 1.4.1 meets the minimum, so the same 1.5.0 update is optional.
        var optional = Offer(feed, "1.4.1", DesktopUpdateChannel.Stable, links);
        Assert.False((await optional.CheckNowAsync(default)).Update!.Mandatory);
        // Dismissing clears the pending offer.
        optional.Dismiss();
        Assert.Null(optional.Offered);

        // The Beta channel reads the beta manifest and offers 1.6.0-beta.1.
        Assert.Equal("1.6.0-beta.1", (await Offer(feed, "1.4.1", DesktopUpdateChannel.Beta, links).CheckNowAsync(default)).Update!.Version);

        // The test expects an unparsable manifest to be reported as UpToDate, not to throw.
        feed.Files["macos/manifest.json"] = "{ broken";
        Assert.Equal(DesktopUpdateCheckOutcome.UpToDate, (await Offer(feed, "1.4.0", DesktopUpdateChannel.Stable, links).CheckNowAsync(default)).Outcome);
    }

    [Fact]
    public async Task The_console_file_dialogs_read_a_path_and_take_an_empty_answer_as_a_cancel()
    {
        using var folder = new TemporaryAppDataFolder("hosting-tests");
        var dialogs = new ConsoleFileDialogs(NullLogger<ConsoleFileDialogs>.Instance);
        // Console.In belongs to the whole process, so it is saved here and restored in finally.
        var input = global::System.Console.In;
        try
        {
            // Three answers in order. The first Open gets the folder path, the second Open gets an
            // empty line and returns null as a cancel, and Save gets the folder.
            global::System.Console.SetIn(new StringReader($"{folder.Path}\n\n{folder.Path}\n"));
            Assert.Equal(folder.Path, await dialogs.OpenAsync([], default));
            Assert.Null(await dialogs.OpenAsync([], default));
            // The answer to Save is a folder, so the file lands at that folder combined with the
            // suggested name.
            var saved = await dialogs.SaveAsync("notes.txt", (stream, token) => stream.WriteAsync("hi"u8.ToArray(), token).AsTask(), default);
            Assert.Equal("hi", File.ReadAllText(Path.Combine(folder.Path, "notes.txt")));
            Assert.Equal(Path.Combine(folder.Path, "notes.txt"), saved);
        }
        finally
        {
            global::System.Console.SetIn(input);
        }
    }

    /// <summary>
    /// Queues posted callbacks instead of running them, so work the watch posts to this context
    /// stays unanswered until Run is called.
    /// </summary>
    sealed class HeldContext : SynchronizationContext
    {
        public readonly ConcurrentQueue<(SendOrPostCallback Callback, object? State)> Posted = new();
        public override void Post(SendOrPostCallback d, object? state) => Posted.Enqueue((d, state));
        /// <summary>
        /// Drains the queue in order, including any callbacks posted while it runs.
        /// </summary>
        public void Run() { while (Posted.TryDequeue(out var post)) post.Callback(post.State); }
    }

    [Fact]
    public async Task The_main_thread_watch_warns_of_a_stall_and_notes_the_answer()
    {
        var logger = new RecordingLogger<DesktopMainThreadWatch>();
        // A probe is sent every 10 ms, and one left unanswered for more than 50 ms counts as a
        // stall.
        var watch = new DesktopMainThreadWatch(Options.Create(new DesktopMainThreadWatchOptions
        {
            Interval = TimeSpan.FromMilliseconds(10),
            Threshold = TimeSpan.FromMilliseconds(50),
        }), logger);
        var held = new HeldContext();
        var outer = SynchronizationContext.Current;
        // HeldContext is made current during StartAsync, so the watch takes it as the context it
        // probes.
        SynchronizationContext.SetSynchronizationContext(held);
        try
        {
            // ConfigureAwait(false) keeps this continuation from being posted to HeldContext,
            // where it would never run.
            await watch.StartAsync(default).ConfigureAwait(false);
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(outer);
        }

        // Polls for up to 500 rounds of 10 ms, about five seconds, until the stall warning
        // appears.
        for (var waited = 0; !logger.Entries.Any(e => e.Level == LogLevel.Warning) && waited < 500; waited++) await Task.Delay(10);
        // Running the held callbacks answers the stalled probe, and the watch then logs at
        // Information.
        held.Run();
        await watch.StopAsync(default);

        // Exactly one Warning followed by one Information is expected for the single stall.
        Assert.Equal([LogLevel.Warning, LogLevel.Information], logger.Entries.Select(e => e.Level));
    }
}
