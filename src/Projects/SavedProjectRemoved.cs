using Jalronor.Sdk.Domain;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// A saved project was removed from the saved projects of the service.
/// </summary>
/// <param name="Id">
/// The identifier of the project being removed.
/// </param>
/// <param name="OccurredOn">
/// The date and time, in UTC, when it was removed.
/// </param>
public sealed record SavedProjectRemoved(SavedProjectId Id, DateTimeOffset OccurredOn) : IDomainEvent;
