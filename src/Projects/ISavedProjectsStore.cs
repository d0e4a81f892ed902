namespace Jalronor.Sdk.Desktop.Projects;

public interface ISavedProjectsStore<TDetails> where TDetails : ISavedProjectDetails
{
    /// <summary>
    /// Returns the list as stored, with no order promised.
    /// </summary>
    ValueTask<SavedProjectsReading<TDetails>> ReadAsync(CancellationToken cancellationToken);

    /// <summary>
    /// change gets the current list and returns the list to keep, or null to leave it untouched.
    /// </summary>
    ValueTask UpdateAsync(
        Func<IReadOnlyList<SavedProject<TDetails>>, IReadOnlyList<SavedProject<TDetails>>?> change,
        CancellationToken cancellationToken);

    /// <summary>
    /// Puts a change out without writing the file first. Same as <see
    /// cref="UpdateAsync"/> for a store whose changes live in memory. Use it for a
    /// change the screen would rather not wait on: a project changes hands as the user
    /// clicks from one to the next, so each click has to land for the list to be worth
    /// anything, never for it to be acknowledged on disk.
    /// </summary>
    public ValueTask UpdateSoonAsync(
        Func<IReadOnlyList<SavedProject<TDetails>>, IReadOnlyList<SavedProject<TDetails>>?> change,
        CancellationToken cancellationToken) => UpdateAsync(change, cancellationToken);
}
