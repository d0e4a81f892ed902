using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// Handles an <see cref="AddSavedProject{TDetails}">AddSavedProject</see> against the <see cref="ISavedProjectsStore{TDetails}"/> of this product.
/// </summary>
internal sealed class AddSavedProjectHandler<TDetails> : ICommandHandler<AddSavedProject<TDetails>>
    where TDetails : ISavedProjectDetails
{
    readonly ISavedProjectsStore<TDetails> _store;
    readonly TimeProvider _clock;

    /// <summary>
    /// Initializes a new instance of this type.
    /// </summary>
    /// <param name="store">The store of the product's projects.</param>
    /// <param name="clock">
    /// The clock a project that carries no creation time of its own is given one by.
    /// </param>
    public AddSavedProjectHandler(ISavedProjectsStore<TDetails> store, TimeProvider clock)
    {
        _store = store;
        _clock = clock;
    }

    /// <inheritdoc/>
    public async Task HandleAsync(AddSavedProject<TDetails> command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command, nameof(command));
        // A null project is reported under the command's parameter name.
        ArgumentNullException.ThrowIfNull(command.Project, nameof(command));

        // A creation time the project carries is kept; otherwise it is the present moment.
        var project = command.Project.CreatedAt is null ? command.Project.CreatedOn(_clock.GetUtcNow()) : command.Project;

        // The duplicate test and the append both work on the list handed to this delegate. The new
        // project is not checked against a list read earlier.
        await _store.UpdateAsync(saved =>
        {
            // Ids are compared with their type's ==. One match is enough to refuse the project.
            if (saved.Any(kept => kept.Id == project.Id))
            {
                throw new InvalidOperationException($"A project is saved under {project.Id} already; a new project takes a new id.");
            }

            // The saved projects keep their order, and the new one goes last.
            return [.. saved, project];
        }, cancellationToken).ConfigureAwait(false);
    }
}
