/*
 * Takes every saved project out of one named folder by setting its folder to null, so the folder
 * disappears from the list. Nothing happens if the name does not parse or no project is in that
 * folder.
 */
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Projects;

internal sealed class DissolveProjectFolderHandler<TDetails>(ISavedProjectsStore<TDetails> store)
    : ICommandHandler<DissolveProjectFolder<TDetails>> where TDetails : ISavedProjectDetails
{
    public async Task HandleAsync(DissolveProjectFolder<TDetails> command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        // A name that fails to parse ends the command quietly, with no error and no store call.
        if (!ProjectFolderName.TryParse(command.Name, out var name, out _))
            return;

        await store.UpdateAsync(saved =>
        {
            // Returning null from the change leaves the stored list untouched; the in-memory store
            // skips both its checks and the assignment in that case.
            if (!saved.Any(project => SavedProjectFolders.IsIn(project, name)))
                return null;
            return [.. saved.Select(project => SavedProjectFolders.IsIn(project, name)
                ? project.MovedTo(null)
                : project)];
        }, cancellationToken).ConfigureAwait(false);
    }
}
