/*
 * Reads all saved projects, sorts them by name ignoring case, runs every project through
 * secrets.WithMissingAsync at the same time, and returns the reading with that list. Any other
 * parts of the reading come through unchanged.
 */
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using System.Globalization;

namespace Jalronor.Sdk.Desktop.Projects;

public sealed record ListSavedProjects<TDetails> : IQuery<SavedProjectsReading<TDetails>>
    where TDetails : ISavedProjectDetails;

internal sealed class ListSavedProjectsHandler<TDetails>(ISavedProjectsStore<TDetails> store, SavedProjectSecrets secrets)
    : IQueryHandler<ListSavedProjects<TDetails>, SavedProjectsReading<TDetails>> where TDetails : ISavedProjectDetails
{
    public async Task<SavedProjectsReading<TDetails>> HandleAsync(ListSavedProjects<TDetails> query,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        var reading = await store.ReadAsync(cancellationToken).ConfigureAwait(false);
        // Task.WhenAll keeps the input order, so the sorted order survives the concurrent secret
        // checks. For example, "beta", "Alpha" and "gamma" come back as Alpha, beta, gamma.
        var projects = await Task.WhenAll(reading.Projects
            .OrderBy(static project => project.Name.Value, Alphabetical)
            .Select(project => secrets.WithMissingAsync(project, cancellationToken))).ConfigureAwait(false);
        return reading with { Projects = projects };
    }

    /// <summary>
    /// Comparison uses the invariant culture and ignores case, so the order does not depend on the
    /// user's locale.
    /// </summary>
    private static readonly StringComparer Alphabetical = StringComparer.Create(CultureInfo.InvariantCulture, true);
}
