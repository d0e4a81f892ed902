using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Domain.Identifiers;

namespace Jalronor.Sdk.Desktop.Projects.Exchange;

/// <summary>
/// Brings saved projects in from an exchange file: the file is read and parsed by one of the known formats, a preview
/// of what would arrive is built, and only the candidates the user chose are saved, together with the secrets the file
/// carried for them.
///
/// The rules of <see cref="SavedProjectExchangeRules{TDetails}"/> decide how an arriving project looks once its secrets
/// are accounted for, whether it is tunneled and which key files it refers to.
/// </summary>
public sealed class SavedProjectImports<TDetails> where TDetails : ISavedProjectDetails
{
	/// <summary>A projects file has no place being bigger than this, and a text field this size is not a file anyone picked.</summary>
	public const long MaximumLength = 5L * 1024L * 1024L;

	readonly ISavedProjectsStore<TDetails> _projects;
	readonly SavedProjectSecrets _secrets;
	readonly IMachineFiles _files;
	readonly SavedProjectExchangeRules<TDetails> _rules;
	readonly IReadOnlyList<IConnectionImporter<TDetails>> _importers;

	/// <param name="importers">Every format this application takes in.</param>
	public SavedProjectImports(ISavedProjectsStore<TDetails> projects, SavedProjectSecrets secrets, IMachineFiles files, SavedProjectExchangeRules<TDetails> rules, IEnumerable<IConnectionImporter<TDetails>> importers)
	{
		ArgumentNullException.ThrowIfNull(projects);
		ArgumentNullException.ThrowIfNull(secrets);
		ArgumentNullException.ThrowIfNull(files);
		ArgumentNullException.ThrowIfNull(rules);
		ArgumentNullException.ThrowIfNull(importers);

		_projects = projects;
		_secrets = secrets;
		_files = files;
		_rules = rules;

		//The shared exchange file leads and the other formats follow, so a file read without naming a format is tried
		//as the shared file first.
		_importers = [.. importers.OrderBy(importer => importer is SavedProjectsExchangeFile<TDetails> ? 0 : 1)];
	}

	/// <summary>
	/// The connections a file the user named is offering to add, read from its path. A file larger than
	/// <see cref="MaximumLength"/> is refused before it is read. Null when there is no path, the file cannot be
	/// examined or read, or no format reads it.
	/// </summary>
	public async Task<ConnectionsImport<TDetails>?> ReadFileAsync(string path, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(path);

		if (String.IsNullOrWhiteSpace(path)) return null;

		var info = (await _files.InfoAsync(path, cancellationToken).ConfigureAwait(false)).Content;
		// A null info covers a path that cannot be examined, and the size test keeps an oversized
		// file from being read into memory.
		if (info is null || info.Length > MaximumLength) return null;

		var read = await _files.ReadTextAsync(path, cancellationToken).ConfigureAwait(false);
		// With no format named, the shared exchange file is tried first, in the order set in the
		// constructor.
		return read.Content is { } text ? Read(text, format: null) : null;
	}

	/// <summary>
	/// The connections a file offers, built by the first of this import's formats that reads the text. Null when no
	/// format reads it.
	/// </summary>
	/// <remarks>
	/// When a format is named, only the importer of that format is asked; otherwise every importer is tried in order.
	/// </remarks>
	public ConnectionsImport<TDetails>? Read(string text, string? format = null)
	{
		ArgumentNullException.ThrowIfNull(text);

		// The format name is matched ordinally, so it must match the importer's Format exactly,
		// including case.
		foreach (var importer in _importers) if (format is null || String.Equals(importer.Format, format, StringComparison.Ordinal))
		{
			//An importer that does not recognise the text leaves the next one its chance.
			if (importer.TryRead(text, out var import)) return import;
		}

		return null;
	}

	/// <summary>
	/// The preview of an import: each connection as it would arrive against the list as it is now, with the name it
	/// would clash with, whether its folder is new, the secrets it would lack and the key files this machine does not hold.
	/// </summary>
	public async Task<ConnectionsToImport> ReviewAsync(ConnectionsImport<TDetails>? import, CancellationToken cancellationToken)
	{
		if (import is null) return ConnectionsToImport.Unreadable();
		// A format that recognised the file but declined it carries its refusal through to the
		// preview.
		if (import.Refusal is { } refusal) return ConnectionsToImport.Refused(refusal);

		var connections = import.Connections;
		var stored = await _projects.ReadAsync(cancellationToken).ConfigureAwait(false);
		// Each connection gets a fresh id for the preview only; SaveAsync keeps it unless the
		// store already holds that id.
		var arrivals = Arrivals(stored.Projects, [.. connections.Select(exchanged => (exchanged, Identifier.New<SavedProjectId>()))]);

		var candidates = new List<ImportCandidate>(arrivals.Count);
		for (var index = 0; index < arrivals.Count; index++)
		{
			var (project, taken) = arrivals[index];
			candidates.Add(new ImportCandidate
			{
				Id = project.Id.Value,
				Index = index,
				Name = project.Name.Value,
				NameInFile = connections[index].Project.Name.Value,
				NameTakenBy = taken,
				Summary = project.Details.Summary,
				Initials = project.Initials,
				Color = project.Color,
				Folder = project.Folder?.Value ?? "",
				NewFolder = project.Folder is { } folder && SavedProjectFolders.Named(stored.Projects, folder) is null,
				Favorite = project.Favorite,
				Tunneled = _rules.Tunneled(project),
				MissingSecrets = project.MissingSecrets,
				MissingFiles = await MissingFilesAsync(project, cancellationToken).ConfigureAwait(false),
				Warnings = connections[index].Warnings
			});
		}

		return ConnectionsToImport.Read(candidates);
	}

	/// <summary>
	/// Adds the chosen candidates onto the list as it is at the moment of saving rather than as it was when the preview
	/// was shown, and writes the secrets the file carried for them. The secrets go first; should the list fail to be
	/// updated, the secrets just written are deleted again and the failure is passed on.
	/// </summary>
	public async Task<ImportSavedProjectsAnswer> SaveAsync(ConnectionsImport<TDetails>? import, IReadOnlyList<ImportCandidate> chosen, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(chosen);

		var read = import is { Refusal: null } ? import.Connections : null;
		if (read is null) return ImportSavedProjectsAnswer.Unreadable();

		//Only candidates that point at a connection of this file count, each taken once and in the file's order. A
		//candidate without an id, or with one the list already holds, is given a new id.
		var stored = await _projects.ReadAsync(cancellationToken).ConfigureAwait(false);
		// A malformed or stale selection is filtered here rather than refused: a null candidate or
		// an index outside the file is dropped, and a repeated index keeps its first candidate.
		// For a file of three connections, indexes 2, 5, 2 and 0 become 0 then 2.
		var picked = chosen
			.Where(candidate => candidate is not null && candidate.Index >= 0 && candidate.Index < read.Count)
			.DistinctBy(candidate => candidate.Index)
			.OrderBy(candidate => candidate.Index)
			.Select(candidate => (Chosen(read[candidate.Index], candidate),
				candidate.Id == Guid.Empty || stored.Projects.Any(saved => saved.Id.Value == candidate.Id) ? Identifier.New<SavedProjectId>() : new SavedProjectId(candidate.Id)))
			.ToList();

		// Nothing usable was chosen, so nothing is written and the answer is an empty success
		// rather than a failure.
		if (picked.Count == 0) return ImportSavedProjectsAnswer.Saved((IReadOnlyList<Guid>) []);

		//The secrets first, so a crash between the two leaves a project without secrets, which reads the same as a project
		//imported without any, rather than secrets left under a project the preview never asked about.
		foreach (var (exchanged, id) in picked) foreach (var (name, content) in exchanged.SecretsCarried) await _secrets.WriteAsync(id, name, content, cancellationToken).ConfigureAwait(false);

		//Placed against the list as it is now, inside the write: a project added by hand while the dialogue was open is
		//never silently renamed under someone, and the one that comes to be its name is what the answer names.
		var arrived = (IReadOnlyList<SavedProject<TDetails>>) [];

		//One update for everything this import adds. Should it fail, the secrets written above are deleted again before
		//the failure is passed on.
		try
		{
			await _projects.UpdateAsync(saved =>
			{
				// Recomputed on every call of the callback, so if the store runs it more than once
				// the last call decides what arrived is.
				arrived = [.. Arrivals(saved, picked).Select(placed => placed.Project)];
				return [.. saved, .. arrived];
			}, cancellationToken).ConfigureAwait(false);
		}
		catch
		{
			// CancellationToken.None lets the cleanup finish even when the save failed because it
			// was cancelled.
			foreach (var (exchanged, id) in picked) foreach (var name in exchanged.SecretsCarried.Keys) await _secrets.DeleteAsync(id, name, CancellationToken.None).ConfigureAwait(false);
			throw;
		}

		//The ids of the projects as they were placed inside the update, which is what the store actually holds.
		return ImportSavedProjectsAnswer.Saved(arrived.Select(project => project.Id.Value).ToList());
	}

	/// <summary>
	/// The projects a set of arrivals are actually placed as against the given list, in the arrivals' order, each with
	/// the project whose name it would have taken, and with its secrets accounted for by the exchange rules.
	/// </summary>
	IReadOnlyList<(SavedProject<TDetails> Project, ImportNameTaken TakenBy)> Arrivals(IReadOnlyList<SavedProject<TDetails>> saved, IReadOnlyList<(ExchangedConnection<TDetails> Exchanged, SavedProjectId Id)> arriving)
	{
		// Placement runs against the list passed in, so the preview and the save can settle on
		// different names when the list changed between them. The current UI culture goes along,
		// which can sway how names are compared or formed.
		var placed = ConnectionArrivals.Placed<TDetails>(saved, arriving.Select(each => (each.Exchanged.Project, each.Id)), System.Globalization.CultureInfo.CurrentUICulture);

		// The placed projects are matched to the arrivals by position, which holds only while
		// Placed returns one entry per arrival in the same order.
		return [.. placed.Select((each, index) => (
			_rules.Arrived(each.Project, arriving[index].Exchanged.SecretsGiven, [.. arriving[index].Exchanged.SecretsCarried.Keys]),
			each.Taken))];
	}

	/// <summary>The connection with the person's choices on its candidate: its name, its folder (none when blank) and whether it is a favourite.</summary>
	static ExchangedConnection<TDetails> Chosen(ExchangedConnection<TDetails> exchanged, ImportCandidate candidate)
	{
		var project = exchanged.Project.MarkedFavorite(candidate.Favorite).MovedTo(ProjectFolderName.TryParse(candidate.Folder, out var folder, out _) ? folder : null);
		return exchanged with { Project = SavedProjectName.TryParse(candidate.Name, out var name, out _) ? project.Renamed(name) : project };
	}

	/// <summary>The key files a project refers to that this machine cannot find.</summary>
	async Task<IReadOnlyList<string>> MissingFilesAsync(SavedProject<TDetails> project, CancellationToken cancellationToken)
	{
		var missing = new List<string>();
		// Blank paths are skipped and repeats checked once, so each missing file is listed a
		// single time.
		foreach (var path in _rules.FilesOf(project).Where(path => !String.IsNullOrWhiteSpace(path)).Distinct(StringComparer.Ordinal))
		{
			var info = (await _files.InfoAsync(path, cancellationToken).ConfigureAwait(false)).Refusal;
			// Any refusal from the file lookup counts as missing, whatever its reason.
			if (info is not null) missing.Add(path);
		}

		return missing;
	}
}
