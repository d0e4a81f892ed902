/*
 * Declares a command that moves one project, by id, into a named folder or out of any folder.
 */
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Domain;

namespace Jalronor.Sdk.Desktop.Projects;

public sealed record MoveSavedProjectToFolder<TDetails>(Guid Id, string? Folder) : ICommand<ProjectOrganizeAnswer>
    where TDetails : ISavedProjectDetails;
