/*
 * Tests the saved-projects building blocks directly, without dependency injection: the JSON file
 * store, copy naming, list lines over shelves, and the exchange file used by the export and import
 * handlers. Db is the sample project details type shared with the job tests. Each test works in
 * its own temporary app-data folder, and Store() builds a new SavedProjectsFile each time, so a
 * later call reads what an earlier one left on disk.
 */
using System.Globalization;
using System.Text;
using System.Text.Json.Serialization;
using Jalronor.Sdk.Desktop.Machine;
using Jalronor.Sdk.Desktop.Preview;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Projects.Exchange;
using Jalronor.Sdk.Domain.Identifiers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;

namespace Jalronor.Sdk.Desktop.Tests;

/// <summary>
/// SecretsNeeded names the secrets a project must have, SecretNames all the secrets it may carry,
/// and Summary the text shown in import previews. All three are JsonIgnore, so only Host reaches
/// the file.
/// </summary>
public sealed record Db(string Host) : ISavedProjectDetails
{
    [JsonIgnore] public IReadOnlyList<string> SecretsNeeded => ["password"];
    [JsonIgnore] public IReadOnlyList<string> SecretNames => ["password", "key"];
    [JsonIgnore] public string Summary => Host;
}

[JsonSerializable(typeof(Db))]
public sealed partial class DbJsonContext : JsonSerializerContext;

public sealed class ProjectsTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance per test and calls Dispose afterwards, so each test gets a fresh
    /// folder that is deleted at the end.
    /// </summary>
    readonly TemporaryAppDataFolder _folder = new("projects-tests");

    public void Dispose() => _folder.Dispose();

    /// <summary>
    /// A new store over the same folder and file each call, so reads through a fresh Store() come
    /// from the file, not from an earlier instance's memory.
    /// </summary>
    SavedProjectsFile<Db> Store() => new(_folder, "projects.json", DbJsonContext.Default.Db, null, TimeProvider.System, NullLogger<SavedProjectsFile<Db>>.Instance);

    string StorePath => Path.Combine(_folder.Path, "projects.json");

    static SavedProjectName Name(string text) => SavedProjectName.TryParse(text, out var name, out _) ? name : throw new ArgumentException(text);

    static SavedProject<Db> Project(string name, string host = "db") =>
        SavedProject<Db>.Create(Identifier.New<SavedProjectId>(), Name(name), new Db(host), DateTimeOffset.UnixEpoch);

    [Fact]
    public async Task The_file_store_reads_back_what_it_kept_and_refuses_a_broken_list_leaving_the_file()
    {
        ProjectFolderName.TryParse("Work", out var work, out _);
        // Folder, favorite, color and missing secrets are all set so that every field has to
        // round-trip through the file.
        var home = Project("Home", "db.local").MovedTo(work).MarkedFavorite(true).Recolored(IdentityColor.Teal).Missing(["password"]);
        await Store().UpdateAsync(_ => [home], default);

        var read = Assert.Single((await Store().ReadAsync(default)).Projects);
        Assert.Equal((home.Id, "Home", "Work", true, IdentityColor.Teal, "db.local", DateTimeOffset.UnixEpoch, "password"),
            (read.Id, read.Name.Value, read.Folder!.Value, read.Favorite, read.ChosenColor, read.Details.Host, read.CreatedAt, Assert.Single(read.MissingSecrets)));
        Assert.Contains("#", File.ReadAllText(StorePath));

        var before = File.ReadAllText(StorePath);
        // An update returning the same project twice throws InvalidOperationException. The file
        // text stays exactly as it was, so a refused update writes nothing.
        await Assert.ThrowsAsync<InvalidOperationException>(() => Store().UpdateAsync(kept => [.. kept, kept[0]], default).AsTask());
        Assert.Equal(before, File.ReadAllText(StorePath));
    }

    [Fact]
    public async Task The_file_store_moves_aside_what_it_cannot_read_and_writes_soon_changes_on_flush()
    {
        // The id "nope" cannot be read as an id, so the file is unreadable. ReadAsync returns no
        // projects and a MovedAside path that exists, without throwing.
        File.WriteAllText(StorePath, "{\"version\":2,\"projects\":[{\"id\":\"nope\",\"name\":\"x\"}]}");
        await using var store = Store();

        var reading = await store.ReadAsync(default);

        Assert.Empty(reading.Projects);
        Assert.True(File.Exists(reading.MovedAside));
        // UpdateSoonAsync is seen at once by reads on the same store, yet no file exists until
        // FlushAsync. The fresh store afterwards proves the flush wrote it.
        await store.UpdateSoonAsync(_ => [Project("Soon")], default);
        Assert.Equal("Soon", Assert.Single((await store.ReadAsync(default)).Projects).Name.Value);
        Assert.False(File.Exists(StorePath));
        await store.FlushAsync(default);
        Assert.Equal("Soon", Assert.Single((await Store().ReadAsync(default)).Projects).Name.Value);
    }

    [Fact]
    public void A_copy_is_named_as_a_copy_then_numbered_and_cut_to_fit()
    {
        var culture = CultureInfo.InvariantCulture;
        var home = Name("Home");

        // A taken "(copy)" name, matched regardless of case, moves on to "(copy 2)".
        Assert.Equal("Home (copy)", SavedProjectCopyName.Of(home, [home], culture).Value);
        Assert.Equal("Home (copy 2)", SavedProjectCopyName.Of(home, [home, Name("home (COPY)")], culture).Value);
        // A 100-character base is cut so that the copy name stays at 100 characters and still ends
        // with " (copy)".
        var copy = SavedProjectCopyName.Of(Name(new string('a', 100)), [], culture).Value;
        Assert.Equal(100, copy.Length);
        Assert.EndsWith("a (copy)", copy);
    }

    [Fact]
    public void A_project_on_both_shelves_is_taken_once_among_the_ids()
    {
        var home = new ProjectEntry { Id = "home", Name = "Home", Initials = "H", Color = IdentityColor.Teal, Detail = "db", Favorite = true };
        // The same entry sits in both Favorites and Loose, and ProjectsAmong must return it once
        // for the id "home".
        var lines = ProjectListLines.Of(new SavedProjectShelves<ProjectEntry> { Favorites = [home], Loose = [home], Folders = [] });

        Assert.Same(home, Assert.Single(lines.ProjectsAmong(new HashSet<string> { "home" })));
    }

    [Fact]
    public async Task An_export_reads_back_as_an_import_with_a_clashing_name_numbered_and_secrets_carried()
    {
        var store = Store();
        var secrets = new SavedProjectSecrets(new InMemorySecretStore(), "tests");
        var home = Project("Home");
        await store.UpdateAsync(_ => [home], default);
        await secrets.WriteAsync(home.Id, "password", "hunter2");
        var file = new SavedProjectsExchangeFile<Db>("tests", "Tests", DbJsonContext.Default.Db);
        var dialogs = new PreviewFileDialogs(new ConfigurationBuilder().Build(), _folder);

        // With CarrySecrets, "password" must not appear before the "secrets" key, so secrets are
        // written apart from the project entries that come first.
        var exported = await new ExportSavedProjectsHandler<Db>(store, secrets, file, dialogs).HandleAsync(new([home.Id.Value], CarrySecrets: true), default);
        Assert.DoesNotContain("password", File.ReadAllText(exported.Path!).Split("\"secrets\"")[0]);

        // The imports service checks names against the same store, where Home is still saved, so
        // the candidate becomes "Home (2)".
        var imports = new SavedProjectImports<Db>(store, secrets, new SystemMachineFiles(), new SavedProjectExchangeRules<Db>(), [file]);
        var preview = await new ReadConnectionsToImportHandler<Db>(imports).HandleAsync(new(exported.Path), default);
        var candidate = Assert.Single(preview.Candidates);
        Assert.Equal(("Home (2)", ImportNameTaken.Saved), (candidate.Name, candidate.NameTakenBy));

        // Choices made on the candidate through a with-expression, favorite and folder "Imported",
        // are what the saved project gets. The carried password is stored under the new id,
        // leaving only "key" missing.
        var imported = await new ImportSavedProjectsHandler<Db>(imports).HandleAsync(new(exported.Path, [candidate with { Favorite = true, Folder = "Imported" }]), default);
        var arrived = (await store.ReadAsync(default)).Projects.Single(project => project.Id.Value == Assert.Single(imported.Imported));
        Assert.Equal(("Home (2)", true, "Imported"), (arrived.Name.Value, arrived.Favorite, arrived.Folder?.Value));
        Assert.Equal(["key"], arrived.MissingSecrets);
        Assert.Equal("hunter2", await secrets.ReadAsync(arrived.Id, "password"));
    }

    [Fact]
    public void A_file_of_another_product_is_refused()
    {
        var ours = new SavedProjectsExchangeFile<Db>("tests", "Tests", DbJsonContext.Default.Db);
        var text = "{\"product\":\"other\",\"version\":1,\"connections\":[]}";

        // Recognizes accepts any exchange-shaped JSON, and Read then refuses another product with
        // OtherProduct naming it. Text that is not JSON is not recognized, and a connection with a
        // blank name makes Read throw FormatException.
        Assert.True(ours.Recognizes(text));
        Assert.Equal((ImportRefusal.OtherProduct, "other"), (ours.Read(text).Refusal!.Code, ours.Read(text).Refusal!.Subject));
        Assert.False(ours.Recognizes("not json"));
        Assert.Throws<FormatException>(() => ours.Read("{\"product\":\"tests\",\"connections\":[{\"name\":\" \"}]}"));
    }
}
