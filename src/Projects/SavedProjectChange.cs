namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// Changes one saved project in the store, shared by the handlers that rename, move, replace and otherwise
/// organise saved projects.
/// </summary>
internal static class SavedProjectChange
{
    /// <summary>
    /// Transforms in the store the project with the id <paramref name="id"/> by <paramref name="change"/>,
    /// and gives a <see cref="ProjectOrganizeAnswer"/> of the outcome - <c>ProjectGone</c> when there is no such
    /// project.
    /// </summary>
    public static async Task<ProjectOrganizeAnswer> OfOneAsync<TDetails>(ISavedProjectsStore<TDetails> store,
        Guid id, Func<SavedProject<TDetails>, SavedProject<TDetails>> change,
        CancellationToken cancellationToken) where TDetails : ISavedProjectDetails
    {
        // Only the callback sets this. If the callback never runs, it stays false and the answer
        // is ProjectGone.
        var found = false;
        await store.UpdateSoonAsync(saved =>
        {
            found = saved.Any(project => project.Id.Value == id);
            // Every project with the id goes through change. When none has it, null is handed back
            // instead of a rebuilt list.
            return found
                ? [.. saved.Select(project => project.Id.Value == id ? change(project) : project)]
                : null;
        }, cancellationToken).ConfigureAwait(false);
        return found ? ProjectOrganizeAnswer.Done() : ProjectOrganizeAnswer.Refused(ProjectOrganizeRefusal.ProjectGone);
    }
}
