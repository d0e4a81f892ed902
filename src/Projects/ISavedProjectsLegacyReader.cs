namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>A reader of the projects an earlier version of the app saved, asked once when no file holds them; the app hands it in.</summary>
/// <typeparam name="TDetails">What the app keeps on record about each project.</typeparam>
public interface ISavedProjectsLegacyReader<TDetails>
    where TDetails : ISavedProjectDetails
{
    /// <summary>The projects saved earlier; null when there are none.</summary>
    ValueTask<IReadOnlyList<SavedProject<TDetails>>?> ReadAsync(CancellationToken cancellationToken);
}
