/*
 * Drives the saved-projects feature through a composed app's dispatcher, once over a JSON file and
 * once in memory, so each command and query is checked against both stores. Compose registers a
 * preview machine, the chosen store, the exchange services and a recording handler for
 * SavedProjectRemoved. The first test is one ordered scenario in which each step relies on the
 * state the earlier steps left behind: add, list, get, replace, organise, fold folders, duplicate
 * and remove. The second test exports a project, previews that file for import and imports it
 * back.
 */
using Jalronor.Sdk.Application.DomainEvents;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Projects.Exchange;
using Jalronor.Sdk.Desktop.Storage;
using Jalronor.Sdk.Domain.Identifiers;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Tests;

public sealed class ProjectsJobTests
{
    /// <summary>
    /// Records every SavedProjectRemoved it receives and, when Fault is set, throws that exception.
    /// The test can then see both how many removals were announced and whether a handler failure
    /// reaches the sender.
    /// </summary>
    sealed class Removals : IDomainEventHandler<SavedProjectRemoved>
    {
        public List<SavedProjectRemoved> Heard { get; } = [];
        public Exception? Fault { get; set; }

        public Task HandleAsync(SavedProjectRemoved domainEvent, CancellationToken cancellationToken)
        {
            Heard.Add(domainEvent);
            // The event is added before the throw, so a faulting call still counts as heard.
            return Fault is null ? Task.CompletedTask : throw Fault;
        }
    }

    /// <summary>
    /// onFile picks either the JSON store over "projects.json" or the in-memory store, both under
    /// the "tests" prefix. The Removals instance is registered as a singleton, so the test holds
    /// the same object the app calls.
    /// </summary>
    static ComposedApp Compose(bool onFile, Removals removals) => new(services =>
    {
        services.AddDesktopPreviewMachine("projects-jobs").AddSingleton<IDomainEventHandler<SavedProjectRemoved>>(removals);
        // The discard only lets the conditional choose between the two registrations; neither
        // return value is used.
        _ = onFile
            ? services.AddDesktopSavedProjects("projects.json", "tests", DbJsonContext.Default.Db)
            : services.AddInMemoryDesktopSavedProjects<Db>("tests");
        services.AddDesktopSavedProjectsExchange("tests", "Tests", DbJsonContext.Default.Db);
    });

    /// <summary>
    /// Each project gets a fresh id, a Db whose host is the name plus ".local", and the Unix epoch
    /// as its creation time. A name that does not parse throws instead of producing a project.
    /// </summary>
    static SavedProject<Db> Project(string name) => SavedProject<Db>.Create(Identifier.New<SavedProjectId>(),
        SavedProjectName.TryParse(name, out var parsed, out _) ? parsed : throw new ArgumentException(name), new Db(name + ".local"), DateTimeOffset.UnixEpoch);

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Saved_projects_are_added_listed_got_changed_organised_duplicated_and_removed(bool onFile)
    {
        var removals = new Removals();
        await using var app = Compose(onFile, removals);
        var d = app.Dispatcher;
        var home = Project("Home");
        var work = Project("work");

        await d.SendAsync(new AddSavedProject<Db>(home));
        await d.SendAsync(new AddSavedProject<Db>(work));
        // Adding an already saved project throws InvalidOperationException rather than returning a
        // refusal.
        await Assert.ThrowsAsync<InvalidOperationException>(() => d.SendAsync(new AddSavedProject<Db>(home)));
        var listed = await d.QueryAsync(new ListSavedProjects<Db>());
        Assert.Equal(["Home", "work"], listed.Projects.Select(p => p.Name.Value));
        // "password" is reported missing because Db.SecretsNeeded asks for it and no secret has
        // been written yet.
        Assert.Equal(["password"], listed.Projects[0].MissingSecrets);
        Assert.Equal("Home.local", (await d.QueryAsync(new GetSavedProject<Db>(home.Id.Value)))!.Details.Host);
        // An unknown id yields null, not an exception.
        Assert.Null(await d.QueryAsync(new GetSavedProject<Db>(Guid.NewGuid())));

        // Organise commands return IsDone on success or a ProjectOrganizeRefusal otherwise.
        // Replacing a project never added gives ProjectGone, while an undefined color value throws
        // instead of refusing.
        Assert.True((await d.SendAsync(new ReplaceSavedProject<Db>(home.WithDetails(new Db("other.local"))))).IsDone);
        Assert.Equal(ProjectOrganizeRefusal.ProjectGone, (await d.SendAsync(new ReplaceSavedProject<Db>(Project("Gone")))).Refusal);
        // The name " House " is stored trimmed as "House", as the later read of home shows.
        Assert.True((await d.SendAsync(new RenameSavedProject<Db>(home.Id.Value, " House "))).IsDone);
        // A whitespace-only name is refused with NameRequired rather than stored as empty.
        Assert.Equal(ProjectOrganizeRefusal.NameRequired, (await d.SendAsync(new RenameSavedProject<Db>(home.Id.Value, "  "))).Refusal);
        Assert.True((await d.SendAsync(new SetSavedProjectFavorite<Db>(home.Id.Value, true))).IsDone);
        Assert.Equal(ProjectOrganizeRefusal.ProjectGone, (await d.SendAsync(new SetSavedProjectFavorite<Db>(Guid.NewGuid(), true))).Refusal);
        Assert.True((await d.SendAsync(new RecolorSavedProject<Db>(home.Id.Value, IdentityColor.Pink))).IsDone);
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => d.SendAsync(new RecolorSavedProject<Db>(home.Id.Value, (IdentityColor)42)));
        Assert.True((await d.SendAsync(new MoveSavedProjectToFolder<Db>(home.Id.Value, "Jobs"))).IsDone);
        // A folder name containing a slash is refused with FolderHasSlash and leaves home in
        // "Jobs".
        Assert.Equal(ProjectOrganizeRefusal.FolderHasSlash, (await d.SendAsync(new MoveSavedProjectToFolder<Db>(home.Id.Value, "a/b"))).Refusal);
        // Moving work to "JOBS" puts it in the existing "Jobs" folder, as the following assertion
        // reads back. Folder names therefore match regardless of case, and the first spelling is
        // kept.
        Assert.True((await d.SendAsync(new MoveSavedProjectsToFolder<Db>([work.Id.Value], "JOBS"))).IsDone);
        // One unknown id refuses the whole batch, so work stays in "Jobs" instead of being moved
        // out to no folder.
        Assert.Equal(ProjectOrganizeRefusal.ProjectGone, (await d.SendAsync(new MoveSavedProjectsToFolder<Db>([work.Id.Value, Guid.NewGuid()], null))).Refusal);
        var house = (await d.QueryAsync(new GetSavedProject<Db>(home.Id.Value)))!;
        Assert.Equal(("House", true, IdentityColor.Pink, "Jobs", "other.local"), (house.Name.Value, house.Favorite, house.Color, house.Folder!.Value, house.Details.Host));
        Assert.Equal("Jobs", (await d.QueryAsync(new GetSavedProject<Db>(work.Id.Value)))!.Folder!.Value);

        // Both projects move to "Tasks". Once work sits in "Other", renaming "Tasks" to "other"
        // clashes regardless of case and gives FolderTaken.
        Assert.True((await d.SendAsync(new RenameProjectFolder<Db>("Jobs", "Tasks"))).IsDone);
        await d.SendAsync(new MoveSavedProjectToFolder<Db>(work.Id.Value, "Other"));
        Assert.Equal(ProjectOrganizeRefusal.FolderTaken, (await d.SendAsync(new RenameProjectFolder<Db>("Tasks", "other"))).Refusal);
        // Dissolving "Tasks" leaves home with no folder, and dissolving a blank name completes
        // without throwing.
        await d.SendAsync(new DissolveProjectFolder<Db>("Tasks"));
        await d.SendAsync(new DissolveProjectFolder<Db>(" "));
        Assert.Null((await d.QueryAsync(new GetSavedProject<Db>(home.Id.Value)))!.Folder);

        // The key comes from a separate SavedProjectSecrets with the same "tests" prefix. Writing
        // under it to the app's ISecretStore is what lets the duplicate report no missing secrets,
        // so the copy takes the source's secrets with it.
        await app.Get<ISecretStore>().WriteAsync(new SavedProjectSecrets(new Preview.InMemorySecretStore(), "tests").KeyOf(home.Id, "password"), "hunter2", default);
        var copy = await d.SendAsync(new DuplicateSavedProject<Db>(home.Id.Value));
        // The copy is named "House (copy)" and is not a favorite even though home is. Duplicating
        // an unknown id returns null.
        Assert.Equal(("House (copy)", false), (copy.Name.Value, copy.Favorite));
        Assert.Empty(copy.MissingSecrets);
        Assert.Null(await d.SendAsync(new DuplicateSavedProject<Db>(Guid.NewGuid())));

        await d.SendAsync(new RemoveSavedProject<Db>(copy.Id.Value));
        // The second removal of the same id neither throws nor announces another event, so exactly
        // one removal is heard. Two projects, home and work, remain.
        await d.SendAsync(new RemoveSavedProject<Db>(copy.Id.Value));
        Assert.Equal(copy.Id, Assert.Single(removals.Heard).Id);
        Assert.Equal(2, (await d.QueryAsync(new ListSavedProjects<Db>())).Projects.Count);
        removals.Fault = new InvalidOperationException("heard");
        // With a faulting handler, removal rethrows that same exception instance to the caller.
        Assert.Same(removals.Fault, await Assert.ThrowsAsync<InvalidOperationException>(() => d.SendAsync(new RemoveSavedProject<Db>(work.Id.Value))));
        // Only the file store leaves the renamed project in projects.json under the app's data
        // path.
        if (onFile)
            Assert.Contains("House", File.ReadAllText(Path.Combine(app.DataPath, "projects.json")));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Saved_projects_are_exported_read_to_import_and_imported(bool onFile)
    {
        await using var app = Compose(onFile, new Removals());
        var d = app.Dispatcher;
        var home = Project("Home");
        await d.SendAsync(new AddSavedProject<Db>(home));

        // Exporting a saved id writes a file holding one project, while exporting only unknown ids
        // saves nothing.
        var exported = await d.SendAsync(new ExportSavedProjects<Db>([home.Id.Value], CarrySecrets: false));
        Assert.Equal((true, 1), (exported.IsSaved, exported.Count));
        Assert.False((await d.SendAsync(new ExportSavedProjects<Db>([Guid.NewGuid()], CarrySecrets: false))).IsSaved);

        // Home is still saved, so its candidate clashes with a saved name and is offered as "Home
        // (2)" with the Db summary and an empty folder.
        var preview = await d.QueryAsync(new ReadConnectionsToImport<Db>(exported.Path));
        var candidate = Assert.Single(preview.Candidates);
        Assert.Equal(("Home (2)", ImportNameTaken.Saved, "Home.local", ""), (candidate.Name, candidate.NameTakenBy, candidate.Summary, candidate.Folder));
        // A blank path is reported as not readable rather than throwing.
        Assert.False((await d.QueryAsync(new ReadConnectionsToImport<Db>(" "))).IsReadable);

        var imported = await d.SendAsync(new ImportSavedProjects<Db>(exported.Path, [candidate]));
        // The export did not carry secrets, so the new project lacks both names from
        // Db.SecretNames. A null path makes the import IsUnreadable instead of throwing.
        var arrived = (await d.QueryAsync(new GetSavedProject<Db>(Assert.Single(imported.Imported))))!;
        Assert.Equal("Home (2)", arrived.Name.Value);
        Assert.Equal(["password", "key"], arrived.MissingSecrets);
        Assert.True((await d.SendAsync(new ImportSavedProjects<Db>(null, [candidate]))).IsUnreadable);
    }
}
