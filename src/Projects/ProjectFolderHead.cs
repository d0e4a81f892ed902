namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// One folder on the projects list: its name, how many projects it holds, and whether it is open.
/// </summary>
public sealed record ProjectFolderHead
{
	/// <summary>The name it is shown by, exactly as it was typed.</summary>
	public required string Name { get; init; }

	/// <summary>How many projects it holds.</summary>
	public required int Count { get; init; }

	/// <summary>Whether its projects are among the lines, open or collapsed away.</summary>
	public required bool Expanded { get; init; }
}
