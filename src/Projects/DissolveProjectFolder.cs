using Jalronor.Sdk.Application.Commands;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// Dissolves the project folder of the given name.
/// </summary>
public sealed record DissolveProjectFolder<TDetails>(string Name) : ICommand
    where TDetails : ISavedProjectDetails;
