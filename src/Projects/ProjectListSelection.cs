namespace Jalronor.Sdk.Desktop.Projects;

using System;

/// <summary>Names the project or folder the list selects, and shows whether another selection names the same one.</summary>
public sealed record ProjectListSelection
{
	/// <summary>Not constructed from outside.</summary>
	private ProjectListSelection()
	{
	}

	/// <summary>
	/// A selection sets one of these and leaves the other null, so a project selection never
	/// matches a folder one. Project ids compare exactly, folder names ignoring case, so "Work"
	/// matches "work".
	/// </summary>
	public string Project { get; private init; } = default!;
	public string Folder { get; private init; } = default!;

	/// <summary>The selection of the project the list selects.</summary>
	public static ProjectListSelection OfProject(string id)
	{
		ArgumentNullException.ThrowIfNull(id);

		return new ProjectListSelection { Project = id };
	}

	/// <summary>The selection of the folder the list selects.</summary>
	public static ProjectListSelection OfFolder(string name)
	{
		ArgumentNullException.ThrowIfNull(name);

		return new ProjectListSelection { Folder = name };
	}

	/// <summary>It names the same selection as <paramref name="other"/>.</summary>
	public bool IsTheSameAs(ProjectListSelection? other) => other is not null && string.Equals(Project, other.Project, StringComparison.Ordinal) && string.Equals(Folder, other.Folder, StringComparison.OrdinalIgnoreCase);
}
