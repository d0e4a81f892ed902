using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Domain;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// Pins a project to the top of the saved projects screen, or lets it go back.
/// </summary>
/// <typeparam name="TDetails"> The shape of what the app keeps on record about each
/// project, which the store is built around rather than written twice over. </typeparam>
/// <param name="Id"> Which project to pin or let go back. </param>
/// <param name="Favorite">
/// <see langword="true"/> to pin it; <see langword="false"/> to let it go.
/// </param>
public sealed record SetSavedProjectFavorite<TDetails>(Guid Id, bool Favorite)
    : ICommand<ProjectOrganizeAnswer>
    where TDetails : ISavedProjectDetails;

/// <summary>
/// Every single-project change goes through SavedProjectChange.OfOneAsync, so pinning gets the same
/// answer shape as the other single-project changes.
/// </summary>
internal sealed class SetSavedProjectFavoriteHandler<TDetails>
    : ICommandHandler<SetSavedProjectFavorite<TDetails>, ProjectOrganizeAnswer>
    where TDetails : ISavedProjectDetails
{
    private ISavedProjectsStore<TDetails> store;

    public SetSavedProjectFavoriteHandler(ISavedProjectsStore<TDetails> store) =>
        this.store = store;

    public async Task<ProjectOrganizeAnswer> HandleAsync(
        SetSavedProjectFavorite<TDetails> command, CancellationToken cancellationToken)
    {
        // A null command throws here, before the store is touched.
        ArgumentNullException.ThrowIfNull(command);

        // Only the change to the project is given here; OfOneAsync is handed the store and the id.
        return await SavedProjectChange.OfOneAsync(
            store, command.Id, project => project.MarkedFavorite(command.Favorite),
            cancellationToken).ConfigureAwait(false);
    }
}
