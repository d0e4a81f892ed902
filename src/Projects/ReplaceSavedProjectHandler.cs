/*
 * Replaces a stored saved project wholesale through SavedProjectChange.OfOneAsync, matched on the
 * command project's id, answering Done or refused as ProjectGone.
 */
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>Does <see cref="ReplaceSavedProject{TDetails}"/> at the front end.</summary>
internal sealed class ReplaceSavedProjectHandler<TDetails>(ISavedProjectsStore<TDetails> store)
    : ICommandHandler<ReplaceSavedProject<TDetails>, ProjectOrganizeAnswer>
    where TDetails : ISavedProjectDetails
{
    public async Task<ProjectOrganizeAnswer> HandleAsync(ReplaceSavedProject<TDetails> command,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        ArgumentNullException.ThrowIfNull(command.Project, nameof(command));
        // The change discards the stored copy, so every field, CreatedAt and MissingSecrets
        // included, comes from the command.
        return await SavedProjectChange.OfOneAsync<TDetails>(store, command.Project.Id.Value,
            _ => command.Project, cancellationToken).ConfigureAwait(false);
    }
}
