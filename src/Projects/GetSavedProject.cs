/*
 * Looks up one saved project by its Guid and returns it after secrets.WithMissingAsync has
 * processed it, or null when no project has that id. It reads the store once and does not change
 * it.
 */
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
namespace Jalronor.Sdk.Desktop.Projects;

public sealed record GetSavedProject<TDetails>(Guid Id) : IQuery<SavedProject<TDetails>?>
    where TDetails : ISavedProjectDetails;

internal sealed class GetSavedProjectHandler<TDetails>(ISavedProjectsStore<TDetails> store, SavedProjectSecrets secrets)
    : IQueryHandler<GetSavedProject<TDetails>, SavedProject<TDetails>?> where TDetails : ISavedProjectDetails
{
    public async Task<SavedProject<TDetails>?> HandleAsync(GetSavedProject<TDetails> query,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        var reading = await store.ReadAsync(cancellationToken).ConfigureAwait(false);
        // Compares the raw Guid inside the project's id with the query's Guid.
        var project = reading.Projects.SingleOrDefault(project => project.Id.Value == query.Id);
        // The secrets call is skipped for an unknown id, so the result is then null with no secret
        // lookup.
        return project is null ? null : await secrets.WithMissingAsync(project, cancellationToken).ConfigureAwait(false);
    }
}
