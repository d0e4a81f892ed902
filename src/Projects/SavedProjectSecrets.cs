using System.Linq;
using Jalronor.Sdk.Desktop.Storage;
using Jalronor.Sdk.Domain.Identifiers;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// The secrets of the saved projects: the values that the details of a
/// project name but do not carry, kept in the store of secrets of the app
/// that hosts the SDK under one key prefix. The SDK only offers the names and
/// the storage; the consumer asks the user for them or reads them from
/// wherever it has them.
///
/// The keys that it writes in the storage of secrets have, besides the
/// prefix, the canonical identifier of the project, stable over the time,
/// instead of the position of the project among the others: the store of
/// secrets cannot enumerate its keys, so a key that moved when another
/// project is added or removed would return a value for another project.
/// </summary>
public sealed class SavedProjectSecrets
{
    private readonly ISecretStore _store;
    /// <summary>
    /// Constructor of the secrets of the saved projects.
    /// </summary>
    /// <param name="store">
    /// Given store of secrets of the app that hosts the SDK.
    /// </param>
    /// <param name="keyPrefix">
    /// Given prefix of the keys under which
    /// they are saved, chosen by the app.
    /// </param>
    public SavedProjectSecrets(ISecretStore store, string keyPrefix)
    {
        ArgumentNullException.ThrowIfNull(store);

        ArgumentNullException.ThrowIfNull(keyPrefix);

        // The prefix is non-empty and has no '/', so in every key the first '/' ends the prefix.
        if (string.IsNullOrEmpty(keyPrefix) || !keyPrefix.All(character => char.IsAsciiLetterOrDigit(character) || character is '-')) throw new ArgumentException("'" + keyPrefix + "' is no prefix of the keys of secrets: it is made of letters, digits and '-'.", nameof(keyPrefix));

        _store = store;
        KeyPrefix = keyPrefix;
    }

    /// <summary>
    /// The prefix of the keys under which the secrets of this group are saved.
    /// </summary>
    public string KeyPrefix { get; }

    /// <summary>
    /// The key under which a secret <paramref name="name"/> of a project is
    /// saved within this group: the prefix, the canonical identifier of the
    /// project and the name, separated by <c>/</c>.
    /// </summary>
    /// <param name="project">
    /// Given identifier of the project that the secret belongs to.
    /// </param>
    /// <param name="name">
    /// Given name of the secret.
    /// </param>
    public string KeyOf(SavedProjectId project, string name)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        // With prefix "app-1" and name "token", the key is "app-1/{canonical id}/token".
        return $"{KeyPrefix}/{project.ToCanonicalString()}/{name}";
    }

    /// <summary>
    /// The value of a secret <paramref name="name"/> of a project saved
    /// within this group in its store of secrets: null when it does
    /// not hold it.
    /// </summary>
    /// <param name="project">
    /// Given identifier of the project of the secret.
    /// </param>
    /// <param name="name">
    /// Given name of the secret.
    /// </param>
    /// <param name="cancellationToken">
    /// Given cancellation signal.
    /// </param>
    public Task<string?> ReadAsync(SavedProjectId project, string name, CancellationToken cancellationToken = default)
    {
        // KeyOf checks the name before the store is called. As this method is not async, a blank
        // name throws at the call rather than in the returned task.
        return _store.ReadAsync(KeyOf(project, name), cancellationToken);
    }

    /// <summary>
    /// Saves a secret <paramref name="name"/> of a project within this group
    /// in its store of secrets.
    /// </summary>
    /// <param name="project">
    /// Given identifier of the project of the secret.
    /// </param>
    /// <param name="name">
    /// Given name of the secret.
    /// </param>
    /// <param name="secret">
    /// Given value of the secret.
    /// </param>
    /// <param name="cancellationToken">
    /// Given cancellation signal.
    /// </param>
    public Task WriteAsync(SavedProjectId project, string name, string secret, CancellationToken cancellationToken = default)
    {
        return _store.WriteAsync(KeyOf(project, name), secret, cancellationToken);
    }

    /// <summary>
    /// Removes a secret <paramref name="name"/> of a project within this group
    /// in its store of secrets: what
    /// <see cref="SavedProjects.RemoveAsync"/> does not do, since the
    /// secrets of an entry live here outside that port.
    /// </summary>
    /// <param name="project">
    /// Given identifier of the project of the secret.
    /// </param>
    /// <param name="name">
    /// Given name of the secret.
    /// </param>
    /// <param name="cancellationToken">
    /// Given cancellation signal.
    /// </param>
    public Task DeleteAsync(SavedProjectId project, string name, CancellationToken cancellationToken = default)
    {
        return _store.DeleteAsync(KeyOf(project, name), cancellationToken);
    }

    /// <summary>
    /// A copy of a project <paramref name="project"/> whose missing secrets
    /// are the ones that this group does not hold: its missing secrets and the
    /// secrets that it needs are read from the store, and the ones that the
    /// store does not return stay missing, in the order in which its details
    /// name them and after them the rest in the order they were asked.
    /// </summary>
    /// <param name="project">
    /// Given project to resolve, without the source mutated.
    /// </param>
    /// <param name="cancellationToken">
    /// Given cancellation signal.
    /// </param>
    public async Task<SavedProject<TDetails>> WithMissingAsync<TDetails>(SavedProject<TDetails> project, CancellationToken cancellationToken = default) where TDetails : ISavedProjectDetails
    {
        ArgumentNullException.ThrowIfNull(project);

        // The ordinal union drops duplicates, so each name is read once, with the previously
        // missing ones first.
        List<string> asked = [.. project.MissingSecrets.Union(project.SecretsNeeded, StringComparer.Ordinal)];
        List<string> order = [.. project.Details.SecretNames];
        // The reads run concurrently. WhenAll returns the results in the order of asked, so
        // secrets[at] belongs to asked[at]. A failing read faults the whole call, and no copy is
        // returned.
        string?[] secrets = await Task.WhenAll(asked.Select(name => ReadAsync(project.Id, name, cancellationToken))).ConfigureAwait(false);
        // A null result means the store does not hold the secret, so the name stays missing.
        List<string> missing = [.. asked.Where((_, at) => secrets[at] is null)];
        // Names that the details list take their index there. The rest take order.Count plus their
        // index among missing, which keeps them after the listed ones and in asked order. With
        // SecretNames ["token", "key"] and missing ["extra", "key"], key gets 1 and extra gets 2 +
        // 0 = 2, giving ["key", "extra"].
        return project.Missing(missing.Select((name, at) => (name, position: order.IndexOf(name) is int index and >= 0 ? index : order.Count + at)).OrderBy(secret => secret.position).Select(secret => secret.name));
    }

    /// <summary>
    /// Copies the values of the secrets that the details of a project name to
    /// the group of secrets of another one: the consumer of the application
    /// binds it to <see cref="SavedProjects.DuplicateAsync{TDetails}"/>.
    /// Those that the store of the source does not return are not copied. It
    /// returns the names of the secrets copied.
    /// </summary>
    /// <param name="from">
    /// Given project with the source secrets.
    /// </param>
    /// <param name="to">
    /// Given identifier of the new project.
    /// </param>
    /// <param name="cancellationToken">
    /// Given cancellation signal.
    /// </param>
    public async Task<IReadOnlyList<string>> CopyAsync<TDetails>(SavedProject<TDetails> from, SavedProjectId to, CancellationToken cancellationToken = default) where TDetails : ISavedProjectDetails
    {
        ArgumentNullException.ThrowIfNull(from);

        List<string> copied = [];

        // Only names that the details list are copied, each once even when listed twice. Missing
        // names recorded on the project are not copied.
        foreach (string name in from.Details.SecretNames.Distinct(StringComparer.Ordinal))
        {
            string? value = await ReadAsync(from.Id, name, cancellationToken).ConfigureAwait(false);
            // A secret that the source store does not return is skipped and left out of the
            // result.
            if (value is null) continue;
            // A failing write propagates, and secrets already written for the target stay written.
            await WriteAsync(to, name, value, cancellationToken).ConfigureAwait(false);
            copied.Add(name);
        }

        return copied;
    }

    /// <summary>
    /// Removes the secrets of all the names of a project from the group of
    /// secrets: both the ones that its details reference and the ones left
    /// missing for it. Returns the names of the secrets that the store could
    /// not delete, for the consumer to report without stopping the removal of
    /// the entry.
    /// </summary>
    /// <param name="project">
    /// Given project of the secrets.
    /// </param>
    /// <param name="cancellationToken">
    /// Given cancellation signal.
    /// </param>
    public async Task<IReadOnlyList<string>> ForgetAsync<TDetails>(SavedProject<TDetails> project, CancellationToken cancellationToken = default) where TDetails : ISavedProjectDetails
    {
        ArgumentNullException.ThrowIfNull(project);

        List<string> refused = [];

        // Deletion is sequential, and a name that is both referenced and missing is deleted once.
        foreach (string name in project.Details.SecretNames.Union(project.MissingSecrets, StringComparer.Ordinal))
        {
            try
            {
                await DeleteAsync(project.Id, name, cancellationToken).ConfigureAwait(false);
            }
            // any other error of the store of secrets is reported as a name
            // left behind: the cancellation propagates.
            catch (Exception refusal) when (refusal is not OperationCanceledException)
            {
                // The name is recorded and the loop goes on, so one refusal does not keep the
                // other secrets in the store.
                refused.Add(name);
            }
        }

        return refused;
    }
}
