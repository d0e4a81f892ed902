/*
 * Renames one saved project: the handler parses the requested name first and answers with that
 * parse's refusal, without touching the store, when the name is not valid. Otherwise it passes the
 * store, the command's id and a step that calls Renamed with the parsed name to
 * SavedProjectChange.OfOneAsync, and returns that call's answer.
 */
namespace Jalronor.Sdk.Desktop.Projects;

using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Domain.Identifiers;

/// <summary>Renames a saved project, a kind's own.</summary>
/// <typeparam name="TDetails">The kind's details.</typeparam>
/// <param name="Id">The project to rename.</param>
/// <param name="Name">The project's new name.</param>
public sealed record RenameSavedProject<TDetails>(Guid Id, string Name) : ICommand<ProjectOrganizeAnswer>
	where TDetails : ISavedProjectDetails;

internal sealed class RenameSavedProjectHandler<TDetails> : ICommandHandler<RenameSavedProject<TDetails>, ProjectOrganizeAnswer>
	where TDetails : ISavedProjectDetails
{
	private ISavedProjectsStore<TDetails> store;

	public RenameSavedProjectHandler(ISavedProjectsStore<TDetails> store)
	{
		this.store = store;
	}

	public async Task<ProjectOrganizeAnswer> HandleAsync(RenameSavedProject<TDetails> command, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(command);

		// Parsing comes before any store call, so an invalid name leaves the saved projects as
		// they were.
		if (!SavedProjectName.TryParse(command.Name, out var name, out var refused))
			return ProjectOrganizeAnswer.Refused(refused);

		// The lambda captures the parsed name, not command.Name.
		return await SavedProjectChange.OfOneAsync<TDetails>(store, command.Id, project => project.Renamed(name), cancellationToken).ConfigureAwait(false);
	}
}
