using System.Collections.Concurrent;
using Jalronor.Sdk.Desktop.Storage;

namespace Jalronor.Sdk.Desktop.Preview;

/// <summary>
/// Every secret of the app, held in memory instead of in the system's store of secrets. The preview exists to be clicked through, never to hold a secret that has to last:
/// quitting the app forgets the secrets kept.
/// </summary>
public sealed class InMemorySecretStore : ISecretStore
{
    /// <summary>
    /// Keys compare ordinally, so two keys differing only in case or culture form are two secrets.
    /// The concurrent dictionary lets reads and writes from several callers go on without a lock.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _kept = new(StringComparer.Ordinal);

    /// <inheritdoc cref="ISecretStore.ReadAsync"/>
    public Task<string?> ReadAsync(string key, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(key);
        // A key never written, or deleted, reads as null rather than throwing.
        return Task.FromResult(_kept.TryGetValue(key, out var secret) ? secret : null);
    }

    /// <inheritdoc cref="ISecretStore.WriteAsync"/>
    public Task WriteAsync(string key, string secret, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(secret);
        // Writing a key again replaces the secret kept under it.
        _kept[key] = secret;
        return Task.CompletedTask;
    }

    /// <inheritdoc cref="ISecretStore.DeleteAsync"/>
    public Task DeleteAsync(string key, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(key);
        // Deleting a key not kept is not an error.
        _kept.TryRemove(key, out _);
        return Task.CompletedTask;
    }
}
