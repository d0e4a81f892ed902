namespace Jalronor.Sdk.Desktop.Projects;

using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

/// <summary>Changes the name of a folder projects are in, and every project moves with it.</summary>
/// <typeparam name="TDetails">The kind's details.</typeparam>
/// <param name="From">The folder's name now.</param>
/// <param name="To">The folder's new name.</param>
/// <remarks>Renaming a folder to its own name, to the same letters another way, or renaming one that is nothing, is not a mistake: the folder is as the name says it is, and that is what was asked for, so it is done.</remarks>
public sealed record RenameProjectFolder<TDetails>(string From, string To) : ICommand<ProjectOrganizeAnswer>
	where TDetails : ISavedProjectDetails;

/// <summary>
/// The new name is checked before the old one, so a bad new name is refused even when the old one
/// names no folder.
/// </summary>
internal sealed class RenameProjectFolderHandler<TDetails> : ICommandHandler<RenameProjectFolder<TDetails>, ProjectOrganizeAnswer>
	where TDetails : ISavedProjectDetails
{
	private ISavedProjectsStore<TDetails> store;

	public RenameProjectFolderHandler(ISavedProjectsStore<TDetails> store)
	{
		this.store = store;
	}

	public async Task<ProjectOrganizeAnswer> HandleAsync(RenameProjectFolder<TDetails> command, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(command);

		if (!ProjectFolderName.TryParse(command.To, out var to, out var refused))
			return ProjectOrganizeAnswer.Refused(refused);

		// A name that is no folder's name holds no project, so there is nothing to rename.
		if (!ProjectFolderName.TryParse(command.From, out var from, out _))
			return ProjectOrganizeAnswer.Done();

		// Set inside the update so the answer can tell a taken name from a rename that was done.
		var taken = false;

		await store.UpdateAsync
		(
			saved =>
			{
				// To the same folder this is not another of the account's, whatever letters the name is typed in.
				taken = !to.IsTheSameAs(from) && SavedProjectFolders.Named(saved, to) is not null;
				if (taken)
					return null;

				// No project in the old folder means nothing to move, and the rename counts as
				// done.
				if (!saved.Any(project => SavedProjectFolders.IsIn(project, from)))
					return null;

				var moved = new List<SavedProject<TDetails>>();
				// Every project in the old folder moves to the new one; the others stay as they
				// are, in the same order.
				moved.AddRange(saved.Select(project => SavedProjectFolders.IsIn(project, from) ? project.MovedTo(to) : project));

				return moved;
			},
			cancellationToken
		).ConfigureAwait(false);

		// Only a taken name refuses here; anything else that reached the update is done.
		return taken ? ProjectOrganizeAnswer.Refused(ProjectOrganizeRefusal.FolderTaken) : ProjectOrganizeAnswer.Done();
	}
}
