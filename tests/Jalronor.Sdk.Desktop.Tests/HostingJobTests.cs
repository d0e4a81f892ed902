/*
 * Checks how the app closes and relaunches, how window closes are guarded, and how updates are
 * found, downloaded, applied and scheduled. It covers both the console host and the preview host.
 * The console host records its exit code and output lines through RecordingConsoleProcess. The
 * preview host navigates through a recording NavigationManager. The update tests use a local feed,
 * a fake clock or held downloads, so the test itself decides when each step ends.
 */
using Jalronor.Sdk.Desktop.Console;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Preview;
using Jalronor.Sdk.Desktop.Updates;
using Jalronor.Sdk.Desktop.Window;
using Jalronor.Sdk.Desktop.Windows;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Time.Testing;

namespace Jalronor.Sdk.Desktop.Tests;

public sealed class HostingJobTests
{
    sealed class RecordingNavigation : NavigationManager
    {
        public List<(string Uri, bool ForceLoad)> Sent { get; } = [];
        public RecordingNavigation() => Initialize("http://app.local/", "http://app.local/projects");
        protected override void NavigateToCore(string uri, bool forceLoad) => Sent.Add((uri, forceLoad));
    }

    [Fact]
    public async Task The_console_closes_by_letting_its_folder_go_and_ending_with_0_and_cannot_relaunch()
    {
        var process = new RecordingConsoleProcess();
        await using var app = ComposedApp.OnConsole(_ => { }, process);
        var folder = app.DataPath;

        // The console host cannot relaunch: the query answers false and a relaunch request is
        // refused.
        Assert.False(await app.Dispatcher.QueryAsync(new GetDesktopRelaunch()));
        Assert.False(await app.Dispatcher.SendAsync(new RequestDesktopRelaunch()));
        Assert.True(await app.Dispatcher.SendAsync(new RequestDesktopClose()));

        // Closing ends the process with 0 and removes the app data folder.
        Assert.Equal(0, process.ExitCode);
        Assert.False(Directory.Exists(folder));
        // The console host kind alone, without the console machine, has nothing to close with, so
        // the request throws InvalidOperationException.
        await using var bare = new ComposedApp(services => services.AddDesktopHostKind(DesktopHostKind.Console));
        await Assert.ThrowsAsync<InvalidOperationException>(() => bare.Dispatcher.SendAsync(new RequestDesktopClose()));
    }

    [Fact]
    public async Task The_preview_closes_back_to_the_root_and_relaunches_by_a_forced_load()
    {
        var navigation = new RecordingNavigation();
        await using var app = new ComposedApp(services => services.AddDesktopPreviewMachine("hosting-jobs").AddScoped<NavigationManager>(_ => navigation));

        Assert.True(await app.Dispatcher.SendAsync(new RequestDesktopClose()));
        // Closing the preview navigates to the root without a forced load.
        Assert.Equal(("/", false), navigation.Sent.Single());
        Assert.True(await app.Dispatcher.QueryAsync(new GetDesktopRelaunch()));
        // A close guard answering false blocks the relaunch; disposing it lifts the guard, and the
        // next relaunch goes through.
        using var refusing = app.Get<IDesktopGuardedEnd>().AddCloseGuard(_ => Task.FromResult(false));
        Assert.False(await app.Dispatcher.SendAsync(new RequestDesktopRelaunch()));
        refusing.Dispose();
        Assert.True(await app.Dispatcher.SendAsync(new RequestDesktopRelaunch()));

        // The relaunch is the second navigation: to the root, with a forced load.
        Assert.Equal(("/", true), navigation.Sent[1]);
        // The preview host answers the single BrowserPageDesktopWindow instance as its window.
        Assert.Same(BrowserPageDesktopWindow.Instance, app.Get<Window.IDesktopWindow>());
    }

    [Fact]
    public async Task A_window_is_guarded_and_closed_through_its_scope()
    {
        var closed = false;
        // The registry's delegates do nothing, and the one taking two arguments answers the
        // default id; the test needs only Add.
        var registry = new DesktopWindowRegistry(new DesktopCloseGuards(() => { }, NullLogger.Instance),
            (_, _) => Task.FromResult(default(DesktopWindowId)), () => { }, NullLogger.Instance);
        // Close flips closed, so the test can see the window really closed once the guards allowed
        // it.
        var window = registry.Add(new DesktopWindowControl { Close = () => closed = true });
        // The window scope takes its lifetime from the console machine's ConsoleDesktopLifetime.
        await using var app = ComposedApp.OnConsole(services => services.AddDesktopWindowScope(provider => provider.GetRequiredService<ConsoleDesktopLifetime>()));
        app.Get<DesktopWindowScope>().Attach(window, ChromelessDesktopWindow.Instance);

        // The guard refuses only DesktopEnding.Close. While it stands, both the window close and
        // the app close are refused.
        var guard = await app.Dispatcher.SendAsync(new GuardDesktopWindowClose((ending, _) => Task.FromResult(ending != DesktopEnding.Close)));
        Assert.False(await app.Dispatcher.SendAsync(new RequestDesktopWindowClose()));
        Assert.False(await app.Dispatcher.SendAsync(new RequestDesktopClose()));
        guard.Dispose();
        Assert.True(await app.Dispatcher.SendAsync(new RequestDesktopWindowClose()));

        Assert.True(closed);
        // A null guard is refused with ArgumentNullException.
        await Assert.ThrowsAsync<ArgumentNullException>(() => app.Dispatcher.SendAsync(new GuardDesktopWindowClose(null!)));
    }

    /// <summary>
    /// Builds the two DesktopUpdates keys in memory; a null feed leaves the key without a value.
    /// </summary>
    static IConfiguration Configuration(string? feed, string version) => new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
    {
        ["DesktopUpdates:Feed"] = feed,
        ["DesktopUpdates:CurrentVersion"] = version,
    }).Build();

    [Fact]
    public async Task Updates_are_checked_watched_downloaded_applied_dismissed_and_scheduled()
    {
        await using var feed = await Feed.StartAsync();
        // The manifest offers 1.5.0. The policy's minimum is 1.4.0, and the running 1.4.1 is not
        // below it, so the offer is not mandatory.
        feed.Files["macos/manifest.json"] = "{\"version\":\"1.5.0\",\"url\":\"https://example.invalid/app-1.5.0.dmg\"}";
        feed.Files["policy.json"] = "{\"minimumVersion\":\"1.4.0\"}";
        // The fake clock starts at the Unix epoch and moves only when the test advances it.
        var clock = new FakeTimeProvider(DateTimeOffset.UnixEpoch);
        var process = new RecordingConsoleProcess();
        await using var app = ComposedApp.OnConsole(services => services.AddSingleton<TimeProvider>(clock).AddDesktopUpdates(Configuration(feed.Root, "1.4.1")), process);
        var d = app.Dispatcher;
        var offer = app.Get<DesktopUpdateOffer>();
        using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        // The watch answers the current offer first, null here, then one item for each change.
        await using var watched = d.StreamAsync(new WatchDesktopUpdateOffer(), stop.Token).GetAsyncEnumerator();
        Assert.True(await watched.MoveNextAsync());
        Assert.Null(watched.Current.Offered);

        Assert.Equal("1.4.1", await d.QueryAsync(new GetDesktopVersionRunning()));
        var check = await d.SendAsync(new CheckForDesktopUpdate());
        Assert.Equal((DesktopUpdateCheckOutcome.Available, "1.5.0", false), (check.Outcome, check.Update!.Version, check.Update.Mandatory));
        Assert.True(await watched.MoveNextAsync());
        Assert.Equal("1.5.0", watched.Current.Offered?.Update.Version);

        // This download fails, and the offer records it as Failed rather than the command
        // throwing.
        await d.SendAsync(new DownloadDesktopUpdate());
        Assert.True(offer.Offered!.Failed);
        // On the console, applying writes "Open" and the update's address as a line to the
        // process, then clears the offer.
        await d.SendAsync(new ApplyDesktopUpdate());
        Assert.Equal("Open https://example.invalid/app-1.5.0.dmg", Assert.Single(process.Lines));
        Assert.Null(offer.Offered);
        // Checking again offers the update anew; dismissing clears it.
        await d.SendAsync(new CheckForDesktopUpdate());
        await d.SendAsync(new DismissDesktopUpdate());
        Assert.Null(offer.Offered);

        await d.SendAsync(new StartDesktopUpdateChecks());
        var checkedOnSchedule = new TaskCompletionSource();
        // The handler is added before the clock moves, so the scheduled check cannot finish
        // unseen.
        offer.Checked += () => checkedOnSchedule.TrySetResult();
        // Moving the fake clock 10 seconds sets off a scheduled check, and LastChecked takes the
        // clock's time.
        clock.Advance(TimeSpan.FromSeconds(10));
        await checkedOnSchedule.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(clock.GetUtcNow(), offer.LastChecked);
    }

    /// <summary>
    /// Each check finds Found. Each apply adds a completion source and returns its task, so the
    /// test ends every download by hand. Running continuations asynchronously keeps the download's
    /// follow-up work off the test's thread when the test completes the source.
    /// </summary>
    sealed class HeldUpdates : IDesktopUpdates
    {
        public DesktopUpdate Found { get; set; } = new() { Version = "2.0.0", Mode = DesktopUpdateMode.Install };
        public List<TaskCompletionSource> Downloads { get; } = [];

        public Task<DesktopUpdate?> CheckAsync(CancellationToken cancellationToken) => Task.FromResult<DesktopUpdate?>(Found);

        public Task ApplyAsync(DesktopUpdate update, IProgress<int>? progress, Func<CancellationToken, Task<bool>> mayRestart, CancellationToken cancellationToken)
        {
            Downloads.Add(new(TaskCreationOptions.RunContinuationsAsynchronously));
            return Downloads[^1].Task;
        }
    }

    [Fact]
    public async Task A_download_goes_on_when_its_caller_stops_waiting_and_ends_once_its_update_turns_mandatory()
    {
        var source = new HeldUpdates();
        await using var app = ComposedApp.OnConsole(services => services.AddSingleton<IDesktopUpdates>(source).AddDesktopUpdates(Configuration(null, "1.0.0")));
        var d = app.Dispatcher;
        var offer = app.Get<DesktopUpdateOffer>();
        await d.SendAsync(new CheckForDesktopUpdate());

        using var stop = new CancellationTokenSource();
        var waiting = d.SendAsync(new DownloadDesktopUpdate(), stop.Token);
        // Cancelling only stops the caller's wait. The download goes on, so the second request
        // starts none: the count stays 1 and the offer is still Downloading.
        stop.Cancel();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => waiting);
        await d.SendAsync(new DownloadDesktopUpdate());
        Assert.Equal((1, true, false), (source.Downloads.Count, offer.Offered!.Downloading, offer.Offered.Failed));
        var ended = new TaskCompletionSource();
        // Waits for the change that ends the download, since the failure is handled after
        // SetException returns.
        offer.Changed += () => { if (offer.Offered is { Downloading: false }) ended.TrySetResult(); };
        source.Downloads[0].SetException(new IOException("The line dropped."));
        await ended.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.True(offer.Offered!.Failed);

        // A second download starts, Downloads[1]. While it runs, the check finds the same update
        // now mandatory. When it ends, the offer is mandatory at progress 100.
        var downloading = d.SendAsync(new DownloadDesktopUpdate());
        source.Found = source.Found with { Mandatory = true };
        await d.SendAsync(new CheckForDesktopUpdate());
        source.Downloads[1].SetResult();
        await downloading;
        Assert.Equal((true, 100), (offer.Offered!.Mandatory, offer.Offered.Progress));
    }

    [Fact]
    public async Task The_update_options_refuse_a_relative_feed_on_start()
    {
        await using var app = ComposedApp.OnConsole(services => services.AddDesktopUpdates(Configuration("releases", "1.4.0")));

        // Validation runs when the options value is first read, not when the services are
        // composed, so a relative feed such as "releases" throws here.
        var refused = Assert.Throws<OptionsValidationException>(() => app.Get<IOptions<DesktopUpdatesOptions>>().Value);

        Assert.Contains("not an absolute address", refused.Message);
    }
}
