namespace Jalronor.Sdk.Desktop.Projects;

internal sealed class InMemorySavedProjectsStore<TDetails>(IReadOnlyList<SavedProject<TDetails>> seed)
    : ISavedProjectsStore<TDetails> where TDetails : ISavedProjectDetails
{
    private readonly Lock _gate = new();
    private IReadOnlyList<SavedProject<TDetails>> _projects = seed;

    public ValueTask<SavedProjectsReading<TDetails>> ReadAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Readers get the current list reference. Updates replace it and never change it in place.
        lock (_gate)
            return ValueTask.FromResult(new SavedProjectsReading<TDetails> { Projects = _projects });
    }

    public ValueTask UpdateAsync(
        Func<IReadOnlyList<SavedProject<TDetails>>, IReadOnlyList<SavedProject<TDetails>>?> change,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(change);
        cancellationToken.ThrowIfCancellationRequested();
        // The change runs under the lock, so reading, checking and replacing the list happen as
        // one step.
        lock (_gate)
        {
            // Null means no change, and the checks below are skipped.
            var updated = change(_projects);
            if (updated is null)
                return ValueTask.CompletedTask;
            // Throwing before the assignment leaves the previous list in place.
            ThrowIfNotKept(updated);
            _projects = updated;
        }
        return ValueTask.CompletedTask;
    }

    /// <summary>Refuses a list that cannot be kept: every store of the saved projects makes these checks.</summary>
    internal static void ThrowIfNotKept(IReadOnlyList<SavedProject<TDetails>> updated)
    {
        // The list is one file: a duplicated id or a null project is not data the app
        // can read back, and this one must keep saying so rather than drift.
        if (updated.Any(static project => project is null)
            || updated.Select(static project => project.Id).Distinct().Count() != updated.Count
            || updated.Any(static project => project.MissingSecrets.Any(string.IsNullOrWhiteSpace)))
        {
            throw new InvalidOperationException(
                "The saved projects are not kept: two of them have the same id or one waits for a secret without a name.");
        }
    }
}
