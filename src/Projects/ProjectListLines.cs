using System.Collections.ObjectModel;
using System.Text;
using Jalronor.Sdk.Domain;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// One line of the projects list, of any of its kinds: the shelves, folders and saved projects.
/// </summary>
/// <remarks>Every line has its stable <see cref="Key"/>, made from the project, folder or shelf it shows.</remarks>
public sealed record ProjectLine
{
	/// <summary>The position of the line in the list.</summary>
	public required int Index { get; init; }

	/// <summary>The identifier of the line, made from what it shows.</summary>
	public required string Id { get; init; }

	/// <summary>The saved project this line shows, when that is what it shows.</summary>
	public ProjectEntry? Project { get; init; }

	/// <summary><see langword="true"/> when <see cref="Project"/> is shown among <see cref="ProjectShelf.Favorites"/> and not among the <see cref="ProjectShelf.Loose"/> projects.</summary>
	public bool AmongFavorites { get; init; }

	/// <summary>The folder this line shows, when that is what it shows.</summary>
	public ProjectFolderHead? Folder { get; init; }

	/// <summary>The shelf this line shows, when that is what it shows.</summary>
	public ProjectShelf? Title { get; init; }

	/// <summary>The selection this line stands for: the project, the folder, or nothing when it stands for a shelf.</summary>
	public ProjectListSelection? Selection { get; init; }

	/// <summary>The stable key, like <c>project:0123456789abcdef</c>, <c>folder:POSTERS &amp; CAT ART</c> and <c>title:Favorites</c>.</summary>
	/// <remarks>Folder names are upper-cased, so one name written in two cases gives one key.</remarks>
	public string Key => Project is not null
		? $"project:{Project.Id}"
		: Folder is not null
			? $"folder:{Folder.Name.ToUpperInvariant()}"
			: $"title:{Title}";
}

/// <summary>
/// One saved project on the projects list: its identity, its name, its initials and its <see cref="IdentityColor"/>, the detail that says where it points, its folder, whether it is a favorite, whether it is tunneled, and the secrets it is missing.
/// </summary>
public sealed record ProjectEntry
{
	/// <summary>The identity of the saved project.</summary>
	public required string Id { get; init; }

	/// <summary>The name it was given.</summary>
	public required string Name { get; init; }

	/// <summary>The letters in its mark.</summary>
	public required string Initials { get; init; }

	/// <summary>The color it is marked with.</summary>
	public required IdentityColor Color { get; init; }

	/// <summary>Where it points, in words.</summary>
	public required string Detail { get; init; }

	/// <summary>The folder it is stowed in, or <see langword="null"/> when it stands on a shelf.</summary>
	public string? Folder { get; init; }

	/// <summary>Whether it stands among <see cref="ProjectShelf.Favorites"/>.</summary>
	public bool Favorite { get; init; }

	/// <summary>Whether it is tunneled.</summary>
	public bool Tunneled { get; init; }

	/// <summary>The names of the secrets it is missing.</summary>
	public IReadOnlyList<string> MissingSecrets { get; init; } = [];
}

/// <summary>
/// The lines of the projects list, in the order they are shown: <see cref="ProjectShelf.Favorites"/> and its projects, <see cref="ProjectShelf.Loose"/> and its projects, then each folder and its projects when it is open.
/// </summary>
/// <remarks>
/// A project among <see cref="ProjectShelf.Favorites"/> is shown once per shelf it is among.
/// </remarks>
public sealed class ProjectListLines
{
	private readonly ProjectLine[] _lines;
	/// <summary>
	/// Project ids match exactly, but folder names match in any case, like the collapsed set.
	/// </summary>
	private readonly Dictionary<string, int> _projectAt;
	private readonly Dictionary<string, int> _folderAt;
	/// <summary>
	/// Each array holds, per line, the nearest qualifying line strictly before or after it, or -1
	/// when there is none.
	/// </summary>
	private readonly int[] _next;
	private readonly int[] _previous;
	private readonly int[] _nextProject;
	private readonly int[] _previousProject;
	/// <summary>
	/// First project line, else first folder line, else -1; the fallback for selections that match
	/// no line.
	/// </summary>
	private readonly int _default;

	private ProjectListLines(ProjectLine[] lines, IReadOnlySet<string> collapsed, ProjectListSelection? selected)
	{
		_lines = lines;

		All = Array.AsReadOnly(lines);
		Collapsed = collapsed;

		_projectAt = new(lines.Length, StringComparer.Ordinal);
		_folderAt = new(StringComparer.OrdinalIgnoreCase);

		_next = new int[lines.Length];
		_previous = new int[lines.Length];
		_nextProject = new int[lines.Length];
		_previousProject = new int[lines.Length];

		var options = new List<ProjectListSelection>(lines.Length);
		var first = -1;
		var firstProject = -1;
		var firstFolder = -1;
		var last = -1;
		var lastProject = -1;

		for (var index = 0; index < lines.Length; index++)
		{
			var line = lines[index];

			// Set before this line is looked at, so it points strictly backwards; title lines get
			// neighbours too, though they are never selectable.
			_previous[index] = last;
			_previousProject[index] = lastProject;

			// Title lines carry no selection, so they stay out of Options, First and Last.
			if (line.Selection is not { } selection)
				continue;

			options.Add(selection);
			first = first < 0 ? index : first;
			last = index;

			if (line.Project is { } project)
			{
				// TryAdd keeps the first line, so a project shown both among favorites and loose
				// resolves to its favorites line.
				_projectAt.TryAdd(project.Id, index);
				lastProject = index;
				firstProject = firstProject < 0 ? index : firstProject;
				// A project line is never also a folder line.
				continue;
			}

			if (line.Folder is { } folder)
			{
				// Of folder names differing only in case, the first shown is kept.
				_folderAt.TryAdd(folder.Name, index);
				firstFolder = firstFolder < 0 ? index : firstFolder;
			}
		}

		var nextStep = -1;
		var nextProjectStep = -1;

		// Walking backwards mirrors the first pass, so _next points strictly forwards.
		for (var index = lines.Length - 1; index >= 0; index--)
		{
			_next[index] = nextStep;
			_nextProject[index] = nextProjectStep;

			if (lines[index].Selection is not null)
				nextStep = index;

			if (lines[index].Project is not null)
				nextProjectStep = index;
		}

		Options = options;
		First = first;
		Last = last;
		// With lines [title, p, p], this is 1; with only folders, the first folder.
		_default = firstProject >= 0 ? firstProject : firstFolder;
		// Must come last: Resolve reads _lines, _projectAt, _folderAt and _default, all set above.
		Selected = Resolve(selected);
	}

	/// <summary>The folders that are closed, by name.</summary>
	public IReadOnlySet<string> Collapsed { get; }

	/// <summary>How many lines there are.</summary>
	public int Count => _lines.Length;

	/// <summary>The lines, in the order they are shown.</summary>
	public ReadOnlyCollection<ProjectLine> All { get; }

	/// <summary>The selections, in the order their lines are shown.</summary>
	public IReadOnlyList<ProjectListSelection> Options { get; }

	/// <summary>The selection that is shown, which is <see langword="null"/> only when no project and no folder is.</summary>
	public ProjectListSelection? Selected { get; }

	/// <summary>The first line with a selection, or <c>-1</c> when there is none.</summary>
	public int First { get; }

	/// <summary>The last line with a selection, or <c>-1</c> when there is none.</summary>
	public int Last { get; }

	/// <summary>The line at <paramref name="index"/>, which has to lie on the list.</summary>
	public ProjectLine this[int index] => _lines[index];

	/// <summary>Decides the lines from the shelves, the folders <paramref name="collapsed"/> to close, and the selection asked for.</summary>
	/// <remarks>A project among <see cref="ProjectShelf.Favorites"/> is shown once per shelf it is among.</remarks>
	public static ProjectListLines Of(
		SavedProjectShelves<ProjectEntry> shelves,
		IReadOnlySet<string>? collapsed = null,
		ProjectListSelection? selected = null)
	{
		ArgumentNullException.ThrowIfNull(shelves);

		// Copied so lookups ignore case; a null or empty set shares NoneClosed.
		var closed = collapsed is { Count: > 0 } given
			? new HashSet<string>(given, StringComparer.OrdinalIgnoreCase)
			: NoneClosed;

		var lines = new List<ProjectLine>();

		if (shelves.Favorites.Count > 0)
		{
			lines.Add(TitleOf(ProjectShelf.Favorites, lines.Count));

			foreach (var project in shelves.Favorites)
				lines.Add(LineOf(project, lines.Count, amongFavorites: true));
		}

		// The loose shelf gets a title only under favorites; alone, its projects open the list
		// untitled.
		if (shelves.Favorites.Count > 0 && shelves.Loose.Count > 0)
			lines.Add(TitleOf(ProjectShelf.Loose, lines.Count));

		foreach (var project in shelves.Loose)
			lines.Add(LineOf(project, lines.Count, amongFavorites: false));

		foreach (var folder in shelves.Folders)
		{
			// A collapsed folder still gets its own line, and its Count includes the projects it
			// hides.
			var expanded = !closed.Contains(folder.Name);
			lines.Add(new ProjectLine
			{
				Index = lines.Count,
				Id = "folder-" + Hex(folder.Name.Trim().ToUpperInvariant()),
				Folder = new ProjectFolderHead
				{
					Name = folder.Name,
					Count = folder.Projects.Count,
					Expanded = expanded,
				},
				Selection = ProjectListSelection.OfFolder(folder.Name),
			});

			// Projects in a closed folder get no lines, so ProjectAt gives -1 for them and a
			// selection of one falls back to the default.
			if (!expanded)
				continue;

			foreach (var project in folder.Projects)
				lines.Add(LineOf(project, lines.Count, amongFavorites: false));
		}

		return new(lines.ToArray(), closed, selected);
	}

	/// <summary>The selection among the options that <paramref name="selection"/> answers to, or the default one when it answers to none; <see langword="null"/> only when there is no project and no folder.</summary>
	public ProjectListSelection? Resolve(ProjectListSelection? selection)
	{
		var at = ResolvedAt(selection);

		return at >= 0 ? _lines[at].Selection : null;
	}

	/// <summary>The index of the line <paramref name="selection"/> answers to, or <c>-1</c> when it answers to none.</summary>
	/// <remarks>Of a project shown once per shelf, the first to show wins, among the favorites first.</remarks>
	public int IndexOf(ProjectListSelection? selection)
	{
		// A project is looked for before a folder; a project not on the list still lets the folder
		// match.
		return selection is { } chosen
			? chosen.Project is { } project && _projectAt.TryGetValue(project, out var at)
				? at
				: chosen.Folder is { } folder && _folderAt.TryGetValue(folder, out var folderAt)
					? folderAt
					: -1
			: -1;
	}

	/// <summary>The index of the line <paramref name="selection"/> answers to, or else the first project line, or else the first folder line, or <c>-1</c> when there is neither.</summary>
	public int ResolvedAt(ProjectListSelection? selection)
	{
		var found = IndexOf(selection);

		return found < 0 ? _default : found;
	}

	/// <summary>The index of the nearest selectable line after <paramref name="at"/> when <paramref name="step"/> is positive, or before it otherwise; <paramref name="at"/> has to lie on the list.</summary>
	/// <remarks>It never moves past <see cref="First"/> or <see cref="Last"/>: when there is no such line, it stays at <paramref name="at"/>.</remarks>
	public int Step(int at, int step)
	{
		// Zero or a negative step moves backwards.
		var to = step > 0 ? _next[at] : _previous[at];

		// At either end it stays put, so with [title, p, p] stepping back from 1 gives 1.
		return to < 0 ? at : to;
	}

	/// <summary>The index of the nearest project line after <paramref name="at"/> when <paramref name="step"/> is positive, or before it otherwise, or <c>-1</c> when there is none.</summary>
	public int StepToProject(int at, int step) => step > 0 ? _nextProject[at] : _previousProject[at];

	/// <summary>The index of the line of the project with <paramref name="id"/>, or <c>-1</c> when there is none.</summary>
	public int ProjectAt(string? id) => id is not null && _projectAt.TryGetValue(id, out var at) ? at : -1;

	/// <summary>The projects whose lines lie between <paramref name="from"/> and <paramref name="to"/> in either order, once each.</summary>
	/// <remarks>A project shown among <see cref="ProjectShelf.Favorites"/> and among the <see cref="ProjectShelf.Loose"/> projects is one project once, not once per line.</remarks>
	public IReadOnlySet<string> ProjectsBetween(int from, int to)
	{
		var ids = new HashSet<string>(StringComparer.Ordinal);

		for (var index = Math.Min(from, to); index <= Math.Max(from, to); index++)
		{
			if (_lines[index].Project is { } project)
				ids.Add(project.Id);
		}

		return ids;
	}

	/// <summary>The projects among <paramref name="ids"/>, in the order their lines show them, once each.</summary>
	/// <remarks>A project shown among <see cref="ProjectShelf.Favorites"/> and among the <see cref="ProjectShelf.Loose"/> projects is taken at its first line.</remarks>
	public IReadOnlyList<ProjectEntry> ProjectsAmong(IReadOnlySet<string> ids)
	{
		ArgumentNullException.ThrowIfNull(ids);

		var projects = new List<ProjectEntry>(ids.Count);
		var taken = new HashSet<string>(StringComparer.Ordinal);

		foreach (var line in _lines)
		{
			if (line.Project is { } project && ids.Contains(project.Id) && taken.Add(project.Id))
				projects.Add(project);
		}

		return projects;
	}

	/// <summary>
	/// Must stay above _empty: static initializers run in text order, and _empty reads this field.
	/// </summary>
	private static readonly IReadOnlySet<string> NoneClosed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

	private static readonly ProjectListLines _empty = new([], NoneClosed, null);

	/// <summary>The lines of no projects.</summary>
	public static ProjectListLines Empty => _empty;

	private static ProjectLine TitleOf(ProjectShelf shelf, int index) => new()
	{
		Index = index,
		Id = $"title-{shelf}",
		Title = shelf,
	};

	/// <summary>
	/// A project shown on two shelves gets the same Id on both lines.
	/// </summary>
	private static ProjectLine LineOf(ProjectEntry project, int index, bool amongFavorites) => new()
	{
		Index = index,
		Id = "project-" + Hex(project.Id),
		Project = project,
		AmongFavorites = amongFavorites,
		Selection = ProjectListSelection.OfProject(project.Id),
	};

	/// <summary>
	/// Two upper-case hex digits per UTF-8 byte: a folder named "ab" becomes "AB", then
	/// "folder-4142".
	/// </summary>
	private static string Hex(string text) => Convert.ToHexString(Encoding.UTF8.GetBytes(text));
}
