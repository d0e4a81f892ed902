/*
 * Copies one saved project under a new id and an unused copy name, and returns the copy. Its
 * secrets are copied to the new id first, and then the copy is appended to the stored list. If
 * either step throws, the secrets stored under the new id are deleted and the exception is
 * rethrown. The returned copy goes through the same secrets.WithMissingAsync step that the queries
 * use.
 */
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Domain.Identifiers;
using System.Globalization;

namespace Jalronor.Sdk.Desktop.Projects;

public sealed record DuplicateSavedProject<TDetails>(Guid Id) : ICommand<SavedProject<TDetails>>
    where TDetails : ISavedProjectDetails;

internal sealed class DuplicateSavedProjectHandler<TDetails>(
    ISavedProjectsStore<TDetails> store, SavedProjectSecrets secrets, TimeProvider clock)
    : ICommandHandler<DuplicateSavedProject<TDetails>, SavedProject<TDetails>>
    where TDetails : ISavedProjectDetails
{
    public async Task<SavedProject<TDetails>?> HandleAsync(
        DuplicateSavedProject<TDetails> command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        var reading = await store.ReadAsync(cancellationToken).ConfigureAwait(false);
        // SingleOrDefault throws if two projects share the id; the store's ThrowIfNotKept check
        // exists to keep that from happening. An unknown id returns null before any secret is
        // touched.
        var original = reading.Projects.SingleOrDefault(project => project.Id.Value == command.Id);
        if (original is null)
            return null;

        // The new id is made before anything is written, so the secrets and the list entry are
        // keyed alike.
        var id = Identifier.New<SavedProjectId>();
        SavedProject<TDetails>? copy = null;
        try
        {
            // Secrets come before the list entry, so a copy that appears in the list already has
            // its secrets under the new id.
            await secrets.CopyAsync(original, id, cancellationToken).ConfigureAwait(false);
            await store.UpdateAsync(saved =>
            {
                // The copy name is worked out inside the change, against the list as the store
                // holds it at that moment, not against the earlier reading.
                var name = SavedProjectCopyName.Of(original.Name, [.. saved.Select(project => project.Name)],
                    CultureInfo.CurrentUICulture);
                // The copy is captured in the outer variable; it is set only if the store runs the
                // change.
                copy = original.CopiedAs(id, name, clock.GetUtcNow());
                return [.. saved, copy];
            }, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception)
        {
            // The list refused the copy after its secrets were sent. Taking the copies
            // back keeps the store honest about the secrets it holds, where retrying the
            // duplicate would have left a second, live set behind.
            foreach (var secret in original.Details.SecretNames)
                await secrets.DeleteAsync(id, secret, CancellationToken.None).ConfigureAwait(false);
            throw;
        }

        // The copy is returned after secrets.WithMissingAsync processes it, as for a read.
        return await secrets.WithMissingAsync(copy, cancellationToken).ConfigureAwait(false);
    }
}
