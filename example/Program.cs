// A console app composing the desktop services and using them through the dispatcher.
using System.Text.Json.Serialization;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Dialogs;
using Jalronor.Sdk.Desktop.History;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Domain.Identifiers;
using Microsoft.Extensions.DependencyInjection;

// Each Add call registers one desktop service. Saved projects and history write their values
// through ExampleJson's source-generated type info. The history keys each query by its own text,
// so equal queries share a key.
var services = new ServiceCollection()
    .AddDesktopConsoleMachine("Example")
    .AddDesktopSettings()
    .AddDesktopSavedProjects("projects.json", "example", ExampleJson.Default.Server)
    .AddDesktopSavedProjectsExchange("example", "Example", ExampleJson.Default.Server)
    .AddDesktopHistory("queries", new HistoryOptions<string> { MaxPerScope = 50, SearchText = query => query, Key = query => query }, ExampleJson.Default.String)
    .AddDesktopDialogSizesFile();

await using var provider = services.BuildServiceProvider();

// As the app's host: the start-up work, once.
foreach (var work in provider.GetServices<IDesktopStartupWork>())
    await work.RunAsync(CancellationToken.None);

// The dispatcher and the handlers it reaches are resolved inside this scope, which is disposed
// when the program ends.
using var scope = provider.CreateScope();
var dispatcher = scope.ServiceProvider.GetRequiredService<IDispatcher>();

var settings = await dispatcher.QueryAsync(new GetDesktopSettings());
Console.WriteLine($"Theme at start: {settings.Theme}");
// The with expression copies the settings and changes only Theme. The next query reads the theme
// back to show that it was kept.
await dispatcher.SendAsync(new SaveDesktopSettings(settings with { Theme = DesktopTheme.Dark }));
Console.WriteLine($"Theme kept: {(await dispatcher.QueryAsync(new GetDesktopSettings())).Theme}");

// The null-forgiving name! takes the parse of the fixed text "Staging" as succeeding.
SavedProjectName.TryParse("Staging", out var name, out _);
var project = SavedProject<Server>.Create(Identifier.New<SavedProjectId>(), name!, new Server("staging.example.invalid"), DateTimeOffset.UtcNow);
await dispatcher.SendAsync(new AddSavedProject<Server>(project));
// The copy is asked for by the project's id value, and the answer is the new project. Its name is
// printed next to the listed names.
var copy = await dispatcher.SendAsync(new DuplicateSavedProject<Server>(project.Id.Value));
var listed = await dispatcher.QueryAsync(new ListSavedProjects<Server>());
Console.WriteLine($"Saved projects: {string.Join(", ", listed.Projects.Select(saved => saved.Name.Value))} (the copy: {copy.Name.Value})");

// The same query is recorded twice in the "staging" scope, and only the first entry is kept for
// its id.
var entry = await dispatcher.SendAsync(new RecordHistory<string>("staging", "select 1"));
await dispatcher.SendAsync(new RecordHistory<string>("staging", "select 1"));
var history = await dispatcher.QueryAsync(new GetHistory<string>("staging"));
// Single expects both records to have folded into one entry, whose Runs counts them.
Console.WriteLine($"History: {history.Entries.Single().Item}, run {history.Entries.Single().Runs} times (entry {entry.Id})");

// The size is kept under the key "connect", and the next query reads it back by that key.
await dispatcher.SendAsync(new KeepDialogSize("connect", new DesktopDialogSize { Width = 640, Height = 480 }));
var size = await dispatcher.QueryAsync(new GetDialogSize("connect"));
Console.WriteLine($"Dialog size kept: {size.Width}x{size.Height}");

Console.WriteLine("Closing.");
// The close goes through the dispatcher as the last step, so whatever serves it may end the
// process.
await dispatcher.SendAsync(new RequestDesktopClose());

/// <summary>What the example keeps about a saved project: the server it connects to.</summary>
public sealed record Server(string Host) : ISavedProjectDetails
{
    /// <inheritdoc />
    [JsonIgnore] public IReadOnlyList<string> SecretsNeeded => ["password"];

    /// <inheritdoc />
    [JsonIgnore] public IReadOnlyList<string> SecretNames => ["password"];

    /// <inheritdoc />
    [JsonIgnore] public string Summary => Host;
}

/// <summary>How the example's values are written.</summary>
[JsonSerializable(typeof(Server))]
[JsonSerializable(typeof(string))]
internal sealed partial class ExampleJson : JsonSerializerContext;
