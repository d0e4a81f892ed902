namespace Jalronor.Sdk.Desktop.History;

/// <summary>Keeps the entries of each scope of a history, and their attachments; scopes come canonical.</summary>
/// <typeparam name="T">The item of the history.</typeparam>
internal interface IHistoryStore<T>
{
    /// <summary>The entries of a scope; none for an unknown scope.</summary>
    ValueTask<HistoryReading<T>> ReadAsync(string scope, CancellationToken cancellationToken);

    /// <summary>Replaces the entries of a scope.</summary>
    ValueTask WriteAsync(string scope, IReadOnlyList<HistoryEntry<T>> entries, CancellationToken cancellationToken);

    /// <summary>Keeps an attachment of the scope.</summary>
    ValueTask WriteAttachmentAsync(string scope, Guid attachment, ReadOnlyMemory<byte> content, CancellationToken cancellationToken);

    /// <summary>An attachment of the scope, or a slice of it; null when there is none.</summary>
    ValueTask<byte[]?> ReadAttachmentAsync(string scope, Guid attachment, long offset, int? length, CancellationToken cancellationToken);

    /// <summary>Deletes an attachment of the scope.</summary>
    ValueTask DeleteAttachmentAsync(string scope, Guid attachment, CancellationToken cancellationToken);

    /// <summary>Deletes every attachment of the scope.</summary>
    ValueTask DeleteAttachmentsAsync(string scope, CancellationToken cancellationToken);

    /// <summary>Deletes the scope: its entries, its attachments and what was set aside of it.</summary>
    ValueTask DeleteAsync(string scope, CancellationToken cancellationToken);
}
