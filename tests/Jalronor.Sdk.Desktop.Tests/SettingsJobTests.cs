/*
 * Exercises desktop settings and the features stored with them through a console-composed app's
 * dispatcher. These are the settings record and its watch stream, a set-aside unreadable file, a
 * named section, culture choice, usage sharing, skippable confirmations, reopening, the last
 * welcome page and dialog sizes. Several tests read settings.json under the app's data path to
 * confirm a change reached disk. NextAsync takes the next item from a watch stream with a
 * ten-second limit, so a missing emission fails the test instead of hanging it.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using Jalronor.Sdk.Desktop.Confirmations;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Dialogs;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Preview;
using Jalronor.Sdk.Desktop.Reopening;
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Desktop.Storage;
using Jalronor.Sdk.Desktop.Usage;
using Jalronor.Sdk.Desktop.Welcome;
using Jalronor.Sdk.Localization.Cultures;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Tests;

public sealed class SettingsJobTests
{
    static async Task<T> NextAsync<T>(IAsyncEnumerator<T> stream)
    {
        // Fails both when the stream ends and when nothing arrives within ten seconds.
        Assert.True(await stream.MoveNextAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(10)));
        return stream.Current;
    }

    [Fact]
    public async Task Settings_are_got_saved_and_watched()
    {
        await using var app = ComposedApp.OnConsole(services => services.AddDesktopSettings());
        using var stop = new CancellationTokenSource();
        // The watch stream first yields the current settings, then each saved value. That is why
        // the first read sees the defaults.
        await using var watched = app.Dispatcher.StreamAsync(new WatchDesktopSettings(), stop.Token).GetAsyncEnumerator();

        Assert.Equal(DesktopSettings.Default, await app.Dispatcher.QueryAsync(new GetDesktopSettings()));
        Assert.Equal(DesktopSettings.Default, await NextAsync(watched));
        // The culture " fr-FR " is stored trimmed, and the theme is written to settings.json as
        // the name "Dark". A null settings object throws ArgumentNullException naming "Settings".
        await app.Dispatcher.SendAsync(new SaveDesktopSettings(DesktopSettings.Default with { Theme = DesktopTheme.Dark, Culture = " fr-FR " }));

        Assert.Equal("fr-FR", (await app.Dispatcher.QueryAsync(new GetDesktopSettings())).Culture);
        Assert.Equal(DesktopTheme.Dark, (await NextAsync(watched)).Theme);
        Assert.Equal("Dark", (string)JsonNode.Parse(File.ReadAllText(Path.Combine(app.DataPath, "settings.json")))!["theme"]!);
        Assert.Equal("Settings", (await Assert.ThrowsAsync<ArgumentNullException>(() => app.Dispatcher.SendAsync(new SaveDesktopSettings(null!)))).ParamName);
    }

    [Fact]
    public async Task A_settings_file_set_aside_is_got_watched_and_dismissed()
    {
        await using var app = ComposedApp.OnConsole(services => services.AddDesktopSettings());
        // "[1,2]" is valid JSON but not a settings object. The watch yields null at first, because
        // nothing is set aside until settings are read.
        File.WriteAllText(Path.Combine(app.DataPath, "settings.json"), "[1,2]");
        await using var watched = app.Dispatcher.StreamAsync(new WatchSetAsideSettings()).GetAsyncEnumerator();
        Assert.Null(await NextAsync(watched));

        await app.Dispatcher.QueryAsync(new GetDesktopSettings());
        var setAside = await app.Dispatcher.QueryAsync(new GetSetAsideSettings());
        Assert.True(File.Exists(setAside));
        Assert.Equal(setAside, await NextAsync(watched));
        // A cancelled token makes the dismissal throw and leaves the file set aside. After the
        // real dismissal, both the query and the stream report null.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => app.Dispatcher.SendAsync(new DismissSetAsideSettings(), new CancellationToken(true)));
        await app.Dispatcher.SendAsync(new DismissSetAsideSettings());

        Assert.Null(await app.Dispatcher.QueryAsync(new GetSetAsideSettings()));
        Assert.Null(await NextAsync(watched));
    }

    [Fact]
    public async Task A_settings_section_is_got_saved_and_watched()
    {
        // The "demo" section has a string type and the default "dflt", and is saved under the
        // "demo" key of the same settings.json.
        await using var app = ComposedApp.OnConsole(services => services.AddDesktopSettings().AddDesktopSettingsSection("demo", DataJsonContext.Default.String, "dflt"));
        await using var watched = app.Dispatcher.StreamAsync(new WatchDesktopSettingsSection<string>()).GetAsyncEnumerator();

        Assert.Equal("dflt", await app.Dispatcher.QueryAsync(new GetDesktopSettingsSection<string>()));
        Assert.Equal("dflt", await NextAsync(watched));
        await app.Dispatcher.SendAsync(new SaveDesktopSettingsSection<string>("v2"));

        Assert.Equal("v2", await app.Dispatcher.QueryAsync(new GetDesktopSettingsSection<string>()));
        Assert.Equal("v2", await NextAsync(watched));
        Assert.Equal("v2", (string)JsonNode.Parse(File.ReadAllText(Path.Combine(app.DataPath, "settings.json")))!["demo"]!);
        await Assert.ThrowsAsync<ArgumentNullException>(() => app.Dispatcher.SendAsync(new SaveDesktopSettingsSection<string>(null!)));
    }

    [Fact]
    public async Task The_culture_is_chosen_kept_and_made_known()
    {
        // The chosen culture sets the process-wide DefaultThreadCurrentUICulture, so the finally
        // resets it for later tests.
        await using var app = ComposedApp.OnConsole(services => services.AddInMemoryDesktopSettings().AddSingleton<StoredCultureSelection>());
        try
        {
            await app.Dispatcher.SendAsync(new ChooseCulture("fr-FR"));
            var choice = await app.Dispatcher.QueryAsync(new GetCultureChoice());

            Assert.Equal(("fr-FR", "fr-FR", "fr-FR"), (choice.Chosen, choice.InForce, Assert.Single(choice.Offered)));
            Assert.Equal("fr-FR", CultureInfo.DefaultThreadCurrentUICulture?.Name);
            await app.Dispatcher.SendAsync(new ChooseCulture("no such culture!"));
            // An unknown culture name is kept as Chosen while fr-FR stays in force. A blank choice
            // clears Chosen to null.
            Assert.Equal(("no such culture!", "fr-FR"), ((await app.Dispatcher.QueryAsync(new GetCultureChoice())).Chosen, CultureInfo.DefaultThreadCurrentUICulture?.Name));
            await app.Dispatcher.SendAsync(new ChooseCulture("  "));
            Assert.Null((await app.Dispatcher.QueryAsync(new GetCultureChoice())).Chosen);
        }
        finally
        {
            CultureInfo.DefaultThreadCurrentUICulture = null;
        }
    }

    /// <summary>
    /// Plays the host's usage-sharing setting by holding the flag in a field.
    /// </summary>
    sealed class HostSharing : IDesktopUsageSharing
    {
        bool _shares;
        public Task<bool> SharesAsync(CancellationToken cancellationToken) => Task.FromResult(_shares);
        public Task ShareAsync(bool shares, CancellationToken cancellationToken) { _shares = shares; return Task.CompletedTask; }
    }

    [Fact]
    public async Task Usage_sharing_is_got_and_set_through_the_host_and_refused_without_one()
    {
        await using var hosted = ComposedApp.OnConsole(services => services.AddSingleton<IDesktopUsageSharing, HostSharing>().AddInMemoryDesktopSettings());
        await hosted.Dispatcher.SendAsync(new SetUsageSharing(true));
        Assert.True(await hosted.Dispatcher.QueryAsync(new GetUsageSharing()));

        await using var bare = ComposedApp.OnConsole(services => services.AddInMemoryDesktopSettings());
        // Without a host the query returns null and setting throws InvalidOperationException.
        Assert.Null(await bare.Dispatcher.QueryAsync(new GetUsageSharing()));
        await Assert.ThrowsAsync<InvalidOperationException>(() => bare.Dispatcher.SendAsync(new SetUsageSharing(true)));
    }

    /// <summary>
    /// Only the type matters: the listing hands typeof(Labels) back with the confirmation.
    /// </summary>
    sealed record Labels;

    [Fact]
    public async Task Confirmations_are_listed_skipped_and_asked_again()
    {
        await using var app = ComposedApp.OnConsole(services => services.AddDesktopSettings()
            .AddDesktopConfirmations(declare => declare.Skippable<Labels>(new("close-unsaved", DesktopConfirmationSkipping.Skippable), "Ask on close", hint: "Settings")));

        var declared = await app.Dispatcher.QueryAsync(new GetConfirmations());
        Assert.Equal(("close-unsaved", typeof(Labels), "Settings"), (declared.Confirmations[0].Confirmation.Key, declared.Confirmations[0].Labels, declared.Confirmations[0].Hint));
        // Skipping lists the key in Skipped and writes it to settings.json, and asking again
        // empties Skipped. An undeclared key throws ArgumentException.
        await app.Dispatcher.SendAsync(new SkipConfirmation("close-unsaved"));
        Assert.Equal(["close-unsaved"], (await app.Dispatcher.QueryAsync(new GetConfirmations())).Skipped);
        Assert.Contains("close-unsaved", File.ReadAllText(Path.Combine(app.DataPath, "settings.json")));
        await app.Dispatcher.SendAsync(new AskConfirmationAgain("close-unsaved"));

        Assert.Empty((await app.Dispatcher.QueryAsync(new GetConfirmations())).Skipped);
        await Assert.ThrowsAsync<ArgumentException>(() => app.Dispatcher.SendAsync(new SkipConfirmation("delete")));
    }

    [Fact]
    public async Task Reopening_is_got_chosen_kept_forgotten_and_taken()
    {
        await using var app = ComposedApp.OnConsole(services => services.AddDesktopSettings().AddDesktopReopening());

        Assert.Equal(new ReopeningChoice { Registered = true, AtStart = true }, await app.Dispatcher.QueryAsync(new GetReopening()));
        await app.Dispatcher.SendAsync(new KeepReopenedProject("/x/p.proj"));
        // Forgetting removes the kept path from settings.json, so only the later "/x/q.proj"
        // remains.
        await app.Dispatcher.SendAsync(new ForgetReopenedProject());
        Assert.DoesNotContain("p.proj", File.ReadAllText(Path.Combine(app.DataPath, "settings.json")));
        await app.Dispatcher.SendAsync(new KeepReopenedProject("/x/q.proj"));
        // Turning reopening off and on again keeps the kept path. Take then hands it out once and
        // returns null afterwards.
        await app.Dispatcher.SendAsync(new ChooseReopening(false));
        Assert.False((await app.Dispatcher.QueryAsync(new GetReopening())).AtStart);
        await app.Dispatcher.SendAsync(new ChooseReopening(true));

        Assert.Equal("/x/q.proj", await app.Dispatcher.QueryAsync(new TakeProjectToReopen()));
        Assert.Null(await app.Dispatcher.QueryAsync(new TakeProjectToReopen()));
        Assert.Equal("command", (await Assert.ThrowsAsync<ArgumentException>(() => app.Dispatcher.SendAsync(new KeepReopenedProject(" ")))).ParamName);
    }

    [Fact]
    public async Task The_last_welcome_is_kept_handed_out_once_at_the_next_start_and_forgotten()
    {
        using var folder = new TemporaryAppDataFolder("welcome-jobs");
        // Each start composes a fresh app over the same temporary folder, so the second app finds
        // what the first one wrote.
        ComposedApp Start() => ComposedApp.OnConsole(services => services.AddSingleton<IAppDataFolder>(folder)
            .Configure<DesktopUpdatesOptions>(options => options.CurrentVersion = "1.2.3").AddDesktopLastWelcome());

        await using (var first = Start())
        {
            await first.Dispatcher.SendAsync(new KeepLastWelcome("<p>hi</p>", "dark"));
            // Flushing pending writes before the app is disposed puts the welcome on disk for the
            // next start.
            await first.Get<IDesktopPendingWrites>().FlushAsync(default);
            await Assert.ThrowsAsync<ArgumentNullException>(() => first.Dispatcher.SendAsync(new KeepLastWelcome(null!, "dark")));
        }

        await using var next = Start();
        // Running each registered startup work is what loads the kept welcome, which Take then
        // hands out once and null after.
        foreach (var work in next.Provider.GetServices<IDesktopStartupWork>())
            await work.RunAsync(default);
        var atStart = next.Get<ILastWelcomeAtStart>();
        Assert.Equal("<p>hi</p>", atStart.Take()?.Html);
        Assert.Null(atStart.Take());
        await next.Dispatcher.SendAsync(new ForgetLastWelcome());
        // Forgetting deletes last-welcome.json from the folder.
        Assert.False(File.Exists(Path.Combine(folder.Path, "last-welcome.json")));
    }

    [Fact]
    public async Task Dialog_sizes_are_kept_got_and_forgotten()
    {
        await using var app = ComposedApp.OnConsole(services => services.AddDesktopDialogSizesFile());

        // A kept size reads back equal, forgetting makes the query return null, and a zero width
        // throws ArgumentOutOfRangeException naming "command".
        await app.Dispatcher.SendAsync(new KeepDialogSize("find", new DesktopDialogSize { Width = 640, Height = 480 }));
        Assert.Equal(new DesktopDialogSize { Width = 640, Height = 480 }, await app.Dispatcher.QueryAsync(new GetDialogSize("find")));
        await app.Dispatcher.SendAsync(new ForgetDialogSize("find"));

        Assert.Null(await app.Dispatcher.QueryAsync(new GetDialogSize("find")));
        Assert.Equal("command", (await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() =>
            app.Dispatcher.SendAsync(new KeepDialogSize("find", new DesktopDialogSize { Width = 0, Height = 480 })))).ParamName);
    }
}
