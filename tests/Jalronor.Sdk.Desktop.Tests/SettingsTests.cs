using System.Text.Json.Nodes;
using Jalronor.Sdk.Desktop.Confirmations;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Preview;
using Jalronor.Sdk.Desktop.Reopening;
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Desktop.Storage;
using Jalronor.Sdk.Desktop.Welcome;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace Jalronor.Sdk.Desktop.Tests;

public sealed class SettingsTests : IDisposable
{
    readonly TemporaryAppDataFolder _folder = new("settings-tests");
    readonly DesktopSettingsSetAside _setAside = new();

    public void Dispose() => _folder.Dispose();

    string SettingsPath => Path.Combine(_folder.Path, DesktopSettingsFile.FileName);

    DesktopSettingsFile Store()
    {
        var file = new DesktopJsonFile<JsonObject>(_folder, DesktopSettingsFile.FileName, DesktopSettingsJsonContext.Default.JsonObject,
            new JsonObject(), TimeProvider.System, NullLogger.Instance);
        file.MovedAside += _setAside.Keep;
        return new DesktopSettingsFile(file);
    }

    static (DesktopSettingsSection<T>, DesktopSettingsSectionState<T>) Section<T>(string name, System.Text.Json.Serialization.Metadata.JsonTypeInfo<T> typeInfo, T value)
    {
        var section = new DesktopSettingsSection<T> { Name = name, TypeInfo = typeInfo, Default = value };
        return (section, new DesktopSettingsSectionState<T>(section));
    }

    [Fact]
    public async Task A_settings_file_that_cannot_be_read_is_set_aside_and_reported()
    {
        File.WriteAllText(SettingsPath, "[1,2");
        var watched = new List<string?>();
        using var stop = new CancellationTokenSource();
        var watching = Task.Run(async () =>
        {
            await foreach (var path in new WatchSetAsideSettingsHandler(_setAside).Handle(new(), stop.Token))
            {
                watched.Add(path);
                if (watched.Count == 3) await stop.CancelAsync();
            }
        });
        while (watched.Count == 0) await Task.Delay(10);

        Assert.Equal(DesktopSettings.Default, await Store().ReadAsync(default));
        Assert.StartsWith("settings.invalid-", Path.GetFileName(_setAside.Path));
        Assert.True(File.Exists(_setAside.Path));
        var setAside = _setAside.Path;
        while (watched.Count == 1) await Task.Delay(10);
        _setAside.Dismiss();

        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => watching);
        Assert.Equal([null, setAside, null], watched);
    }

    [Fact]
    public async Task A_section_keeps_its_own_key_and_a_save_keeps_the_others()
    {
        var store = Store();
        var (demo, demoState) = Section("demo", DesktopSettingsJsonContext.Default.JsonObject, new JsonObject());
        var (confirmations, _) = Section("confirmations", ConfirmationsJsonContext.Default.KeptConfirmations, KeptConfirmations.None);
        await store.WriteSectionAsync(confirmations, KeptConfirmations.None.With("close", true), default);
        await new SaveDesktopSettingsSectionHandler<JsonObject>(store, demo, demoState).HandleAsync(new(new JsonObject { ["x"] = 1 }), default);
        await new SaveDesktopSettingsHandler(store, new DesktopSettingsState()).HandleAsync(new(DesktopSettings.Default with { Theme = DesktopTheme.Dark }), default);

        var written = JsonNode.Parse(File.ReadAllText(SettingsPath))!;
        Assert.Equal(1, (int)written["demo"]!["x"]!);
        Assert.Equal("close", (string)written["confirmations"]!["skipped"]![0]!);
        Assert.Equal(DesktopTheme.Dark, (await Store().ReadAsync(default)).Theme);
        Assert.Equal(["close"], (await Store().ReadSectionAsync(confirmations, default)).Skipped);
    }

    [Fact]
    public async Task Watching_gives_the_current_value_then_each_change_and_stops_when_cancelled()
    {
        var store = new InMemoryDesktopSettingsStore();
        var state = new DesktopSettingsState();
        var (section, sectionState) = Section("demo", DesktopSettingsJsonContext.Default.JsonObject, new JsonObject());
        using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(10));

        await using var settings = new WatchDesktopSettingsHandler(store, state).Handle(new(), stop.Token).GetAsyncEnumerator();
        await using var demo = new WatchDesktopSettingsSectionHandler<JsonObject>(store, sectionState).Handle(new(), stop.Token).GetAsyncEnumerator();
        Assert.True(await settings.MoveNextAsync());
        Assert.Equal(DesktopSettings.Default, settings.Current);
        Assert.True(await demo.MoveNextAsync());
        Assert.Same(section.Default, demo.Current);

        await new SaveDesktopSettingsHandler(store, state).HandleAsync(new(DesktopSettings.Default with { Density = DesktopDensity.Compact }), default);
        await new SaveDesktopSettingsSectionHandler<JsonObject>(store, section, sectionState).HandleAsync(new(new JsonObject { ["x"] = 2 }), default);

        Assert.True(await settings.MoveNextAsync());
        Assert.Equal(DesktopDensity.Compact, settings.Current.Density);
        Assert.True(await demo.MoveNextAsync());
        Assert.Equal(2, (int)demo.Current["x"]!);

        var next = settings.MoveNextAsync();
        await stop.CancelAsync();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => next.AsTask());
    }

    sealed record Labels;

    [Fact]
    public async Task Confirmations_refuse_a_double_or_an_always_asked_one_and_keep_skips_in_the_settings()
    {
        var builder = new DesktopConfirmationsBuilder().Skippable<Labels>(new("close", DesktopConfirmationSkipping.Skippable), "Close");
        Assert.Throws<ArgumentException>(() => builder.Skippable<Labels>(new("close", DesktopConfirmationSkipping.Skippable), "Again"));
        Assert.Throws<ArgumentException>(() => builder.Skippable<Labels>(new("delete", DesktopConfirmationSkipping.AlwaysAsked), "Delete"));
        var (section, state) = Section("confirmations", ConfirmationsJsonContext.Default.KeptConfirmations, KeptConfirmations.None);
        var handler = new ConfirmationsHandler(new DesktopConfirmations(builder.Registered, Store(), section, state));

        await handler.HandleAsync(new SkipConfirmation("close"), default);
        Assert.Equal(["close"], (await handler.HandleAsync(new GetConfirmations(), default)).Skipped);
        Assert.Equal(["close"], (await Store().ReadSectionAsync(section, default)).Skipped);
        await handler.HandleAsync(new AskConfirmationAgain("close"), default);
        Assert.Empty((await Store().ReadSectionAsync(section, default)).Skipped);
        await Assert.ThrowsAsync<ArgumentException>(() => handler.HandleAsync(new SkipConfirmation("delete"), default));

        var none = new ConfirmationsHandler(null);
        Assert.Empty((await none.HandleAsync(new GetConfirmations(), default)).Confirmations);
        await none.HandleAsync(new SkipConfirmation("close"), default);
    }

    LastWelcomeStore Welcome(string version, DesktopJsonFile<LastWelcome>? file = null) => new(
        file ?? new DesktopJsonFile<LastWelcome>(_folder, LastWelcomeStore.FileName, LastWelcomeJsonContext.Default.LastWelcome, LastWelcomeStore.Nothing,
            TimeProvider.System, NullLogger.Instance, LastWelcomeStore.Accepts),
        Options.Create(new DesktopUpdatesOptions { CurrentVersion = version }), NullLogger<LastWelcomeStore>.Instance);

    [Fact]
    public async Task The_last_welcome_is_read_back_only_by_its_version_and_taken_once()
    {
        var file = new DesktopJsonFile<LastWelcome>(_folder, LastWelcomeStore.FileName, LastWelcomeJsonContext.Default.LastWelcome, LastWelcomeStore.Nothing,
            TimeProvider.System, NullLogger.Instance, LastWelcomeStore.Accepts);
        var kept = Welcome("1.2.3", file);
        kept.Keep("<p>hi</p>", "dark");
        await kept.ForgetAsync(default);
        kept.Keep("<p>again</p>", "dark");
        await file.FlushAsync(default);

        var atStart = new LastWelcomeAtStart();
        await new LastWelcomeReading(Welcome("1.2.3"), atStart).RunAsync(default);
        var newer = new LastWelcomeAtStart();
        await new LastWelcomeReading(Welcome("1.2.4"), newer).RunAsync(default);

        Assert.Equal("<p>again</p>", atStart.Take()?.Html);
        Assert.Null(atStart.Take());
        Assert.Null(newer.Take());
    }
}
