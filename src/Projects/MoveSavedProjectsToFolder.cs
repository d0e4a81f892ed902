/*
 * Moves a set of projects, by id, into one folder, or out of any folder when Folder is null. The
 * move is all or nothing: one unknown id refuses the whole command.
 */
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Domain;

namespace Jalronor.Sdk.Desktop.Projects;

public sealed record MoveSavedProjectsToFolder<TDetails>(IReadOnlyList<Guid> Ids, string? Folder)
    : ICommand<ProjectOrganizeAnswer> where TDetails : ISavedProjectDetails;

internal sealed class MoveSavedProjectsToFolderHandler<TDetails>(ISavedProjectsStore<TDetails> store)
    : ICommandHandler<MoveSavedProjectsToFolder<TDetails>, ProjectOrganizeAnswer>
    where TDetails : ISavedProjectDetails
{
    public async Task<ProjectOrganizeAnswer> HandleAsync(MoveSavedProjectsToFolder<TDetails> command,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        // A null Ids list throws, while an empty one succeeds with no store call.
        ArgumentNullException.ThrowIfNull(command.Ids, "command.Ids");
        ProjectFolderName? folder = null;
        if (command.Folder is not null && !ProjectFolderName.TryParse(command.Folder, out folder, out var refused))
            return ProjectOrganizeAnswer.Refused(refused!);
        // Duplicate ids collapse here, so [a, a] moves a once.
        var moved = command.Ids.ToHashSet();
        if (moved.Count == 0)
            return ProjectOrganizeAnswer.Done();

        var found = false;
        // UpdateSoonAsync lets the move land without waiting for the file write, as the interface
        // documents.
        await store.UpdateSoonAsync(saved =>
        {
            // found is set inside the change, so it holds what the change saw; if the change never
            // runs, it stays false and the answer is ProjectGone.
            found = moved.All(id => saved.Any(project => project.Id.Value == id));
            if (!found)
                return null;

            // Uses the folder that SavedProjectFolders.Named finds in the list, falling back to
            // the parsed name. A null Folder moves the projects out of any folder.
            var destination = folder is not null ? SavedProjectFolders.Named(saved, folder) ?? folder : null!;
            return [.. saved.Select(project => moved.Contains(project.Id.Value)
                ? project.MovedTo(destination) : project)];
        }, cancellationToken).ConfigureAwait(false);
        return found ? ProjectOrganizeAnswer.Done() : ProjectOrganizeAnswer.Refused(ProjectOrganizeRefusal.ProjectGone);
    }
}
