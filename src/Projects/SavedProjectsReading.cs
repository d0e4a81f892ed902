using Jalronor.Sdk.Domain;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// Everything the saved projects page shows, in one read, on page load.
/// </summary>
/// <typeparam name="TDetails"> What the app keeps on record about each project,
/// fixed at compile time. </typeparam>
/// <remarks>
/// Folded into ONE value so the page reads the store once rather than twice.  The first
/// read on a machine may open the database, and what that open did is carried here so
/// the page can say it.
/// </remarks>
public sealed record SavedProjectsReading<TDetails> where TDetails : ISavedProjectDetails
{
    /// <summary>
    /// The saved projects, in the order the store gave them.  Empty when nothing has
    /// been saved, which the page shows as an empty state rather than an error.
    /// </summary>
    public required IReadOnlyList<SavedProject<TDetails>> Projects { get; init; }

    /// <summary>
    /// Where a settings database that could not be opened was moved aside, or
    /// <see langword="null"/> when nothing was moved.  Moved, NOT deleted, so the
    /// projects behind it can still be recovered.
    /// </summary>
    public string? MovedAside { get; init; }
}
