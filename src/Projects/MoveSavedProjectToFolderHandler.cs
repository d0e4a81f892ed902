/*
 * Moves one saved project into a folder, or out of its folder when no folder name is given. A bad
 * folder name is refused before the store is touched. The store's update callback then sets a
 * captured flag saying whether the project exists, and that flag decides the answer.
 */
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Projects;

internal sealed class MoveSavedProjectToFolderHandler<TDetails>(ISavedProjectsStore<TDetails> store) : ICommandHandler<MoveSavedProjectToFolder<TDetails>, ProjectOrganizeAnswer>
	where TDetails : ISavedProjectDetails
{
	private ISavedProjectsStore<TDetails> _store = store;

	public async Task<ProjectOrganizeAnswer> HandleAsync(MoveSavedProjectToFolder<TDetails> command, CancellationToken cancellationToken)
	{
		// Validation

			ArgumentNullException.ThrowIfNull(command);

			ProjectFolderName? folder = null;
			if (command.Folder is not null && !ProjectFolderName.TryParse(command.Folder, out folder, out var error))
				return ProjectOrganizeAnswer.Refused(error);

		// Application

			var found = false;

			await _store.UpdateSoonAsync(saved => {
				found = saved.Any(project => project.Id.Value == command.Id);

				if (!found)
					return null;

				// SavedProjectFolders.Named returns the name of a folder that already exists, and
				// that name is used; the parsed name is used only when it returns null.
				var destination = folder is not null
					? SavedProjectFolders.Named(saved, folder) ?? folder
					: null;

				return [.. saved.Select(project
					=> project.Id.Value == command.Id
						? project.MovedTo(destination)
						: project)];
			}, cancellationToken).ConfigureAwait(false);

			return found
				? ProjectOrganizeAnswer.Done()
				: ProjectOrganizeAnswer.Refused(ProjectOrganizeRefusal.ProjectGone);
	}
}
