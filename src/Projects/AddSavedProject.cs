using Jalronor.Sdk.Application.Commands;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// Saves a new project of the desktop to its storage.
/// </summary>
/// <param name="Project">
/// The project to save. Where a project under the same <see cref="SavedProject{TDetails}.Id"/>
/// is saved already, this command fails rather than replacing it.
/// </param>
public sealed record AddSavedProject<TDetails>(SavedProject<TDetails> Project) : ICommand
    where TDetails : ISavedProjectDetails;
