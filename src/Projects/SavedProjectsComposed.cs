namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// An internal event of the aggregate: the composed properties of the saved
/// projects were embedded in the given type of details.
/// </summary>
internal sealed record SavedProjectsComposed(System.Type Details);
