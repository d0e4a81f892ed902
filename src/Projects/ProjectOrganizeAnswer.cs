namespace Jalronor.Sdk.Desktop.Projects;

using Jalronor.Sdk.Domain;

/// <summary>What one organizing of the account's projects gave back to its caller.</summary>
public sealed record ProjectOrganizeAnswer
{
	/// <summary>
	/// Null means done; IsDone reads nothing else.
	/// </summary>
	public ProjectOrganizeRefusal? Refusal { get; init; }

	/// <summary>Whether the thing was done, which every organizing of the account's projects is once it has not refused, and has no answer beyond it.</summary>
	public bool IsDone => Refusal is null;

	/// <summary>It was done, with nothing in particular to answer.</summary>
	public static ProjectOrganizeAnswer Done() => new();

	/// <summary>It was refused, for the reason read under <paramref name="reason"/>.</summary>
	public static ProjectOrganizeAnswer Refused(ProjectOrganizeRefusal reason) => new() { Refusal = reason };

	/// <summary>It was refused, because of the refusing error: the one a <c>SavedProject</c> check gives, taken apart so the distinct reason it names is one a client tells apart, and another is refused as what it is, what the application did not expect from a saved project at all.</summary>
	/// <param name="error">The refusing error, a <c>desktop.projects</c> one.</param>
	public static ProjectOrganizeAnswer Refused(Error error)
	{
		ArgumentNullException.ThrowIfNull(error);

		// Only the codes listed here become refusals. Any other code throws rather than answering,
		// so a new check's code needs a case of its own before it can reach a caller.
		return error.Code switch
		{
			SavedProjectErrors.FolderRequiredCode => Refused(ProjectOrganizeRefusal.FolderRequired),

			SavedProjectErrors.FolderTooLongCode => Refused(ProjectOrganizeRefusal.FolderTooLong),
			SavedProjectErrors.FolderHasSlashCode => Refused(ProjectOrganizeRefusal.FolderHasSlash),
			SavedProjectErrors.FolderTakenCode => Refused(ProjectOrganizeRefusal.FolderTaken),
			SavedProjectErrors.NameRequiredCode => Refused(ProjectOrganizeRefusal.NameRequired),
			SavedProjectErrors.NameTooLongCode => Refused(ProjectOrganizeRefusal.NameTooLong),

			_ => throw new ArgumentOutOfRangeException(nameof(error), error.Code, "The error is not one of a saved project."),
		};
	}
}
