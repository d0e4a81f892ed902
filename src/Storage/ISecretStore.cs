namespace Jalronor.Sdk.Desktop.Storage;

/// <summary>Keeps secrets by key; it cannot list its keys.</summary>
public interface ISecretStore
{
    /// <summary>The secret kept under <paramref name="key"/>, or null when none is.</summary>
    Task<string?> ReadAsync(string key, CancellationToken cancellationToken);

    /// <summary>Keeps <paramref name="secret"/> under <paramref name="key"/>, replacing what was there.</summary>
    Task WriteAsync(string key, string secret, CancellationToken cancellationToken);

    /// <summary>Forgets the secret under <paramref name="key"/>; an absent key is no error.</summary>
    Task DeleteAsync(string key, CancellationToken cancellationToken);
}
