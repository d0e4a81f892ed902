namespace Jalronor.Sdk.Desktop.Projects;

using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Domain.Identifiers;

/// <summary>Recolors a saved project, a kind's own.</summary>
/// <typeparam name="TDetails">The kind's details.</typeparam>
/// <param name="Id">The project to recolor.</param>
/// <param name="Color">The project's new color, cleared when it is <c>null</c>.</param>
public sealed record RecolorSavedProject<TDetails>(Guid Id, IdentityColor? Color) : ICommand<ProjectOrganizeAnswer>
	where TDetails : ISavedProjectDetails;

/// <summary>
/// Unlike a rename, nothing is refused before the store is reached; a null color is passed straight
/// to Recolored.
/// </summary>
internal sealed class RecolorSavedProjectHandler<TDetails> : ICommandHandler<RecolorSavedProject<TDetails>, ProjectOrganizeAnswer>
	where TDetails : ISavedProjectDetails
{
	private ISavedProjectsStore<TDetails> store;

	public RecolorSavedProjectHandler(ISavedProjectsStore<TDetails> store)
	{
		this.store = store;
	}

	public async Task<ProjectOrganizeAnswer> HandleAsync(RecolorSavedProject<TDetails> command, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(command);

		// The answer is OfOneAsync's, passed back as it stands.
		return await SavedProjectChange.OfOneAsync<TDetails>(store, command.Id, project => project.Recolored(command.Color), cancellationToken).ConfigureAwait(false);
	}
}
