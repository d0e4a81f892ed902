namespace Jalronor.Sdk.Desktop.History;

/// <summary>A history as the handlers that find it by name see it, whatever its item.</summary>
internal interface IHistoryScopes
{
    /// <summary>The name of the history.</summary>
    string Name { get; }

    /// <summary>Forgets one entry of a scope, and its attachment.</summary>
    ValueTask ForgetAsync(string scope, Guid id, CancellationToken cancellationToken);

    /// <summary>Removes a scope outright.</summary>
    ValueTask ForgetScopeAsync(string scope, CancellationToken cancellationToken);

    /// <summary>The attachment of an entry, or a slice of it.</summary>
    ValueTask<byte[]> ReadAttachmentAsync(string scope, Guid id, long offset, int? length, CancellationToken cancellationToken);

    /// <summary>Empties a scope, its attachments and its notice with it.</summary>
    ValueTask ClearAsync(string scope, CancellationToken cancellationToken);

    /// <summary>Drops the notice that a damaged file of the scope was set aside.</summary>
    void DismissSetAside(string scope);
}
