namespace Jalronor.Sdk.Desktop.History;

/// <summary>Keeps every scope its entries, and every attachment its bytes, for the life of the process.</summary>
/// <remarks>Writing the same scope replaces its entries whole, and deleting it removes them together with
/// its attachments.</remarks>
internal sealed class InMemoryHistoryStore<T> : IHistoryStore<T>
{
    /// <summary>Guards the scopes and the attachments.</summary>
    private readonly Lock _gate = new();

    /// <summary>The entries of each scope, by its key, case-insensitively.</summary>
    private readonly Dictionary<string, IReadOnlyList<HistoryEntry<T>>> _scopes = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The bytes of each attachment, by its scope and identifier.</summary>
    private readonly Dictionary<(string Scope, Guid Attachment), byte[]> _attachments = [];

    /// <inheritdoc/>
    public ValueTask<HistoryReading<T>> ReadAsync(string scope, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using (this._gate.EnterScope())
        {
            // An unknown scope reads as an empty list, never null.
            return ValueTask.FromResult(new HistoryReading<T>
            {
                Entries = this._scopes.GetValueOrDefault(scope) ?? [],
            });
        }
    }

    /// <inheritdoc/>
    public ValueTask WriteAsync(string scope, IReadOnlyList<HistoryEntry<T>> entries, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using (this._gate.EnterScope())
        {
            // The entries are copied, so later changes to the caller's list never reach the store.
            // A key differing only in case replaces the same scope.
            this._scopes[scope] = [.. entries];
        }

        return ValueTask.CompletedTask;
    }

    /// <inheritdoc/>
    public ValueTask WriteAttachmentAsync(string scope, Guid attachment, ReadOnlyMemory<byte> content, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using (this._gate.EnterScope())
        {
            // The bytes are copied, so the caller may reuse its buffer. Writing the same key
            // replaces them.
            this._attachments[(scope, attachment)] = content.ToArray();
        }

        return ValueTask.CompletedTask;
    }

    /// <inheritdoc/>
    public ValueTask<byte[]?> ReadAttachmentAsync(string scope, Guid attachment, long offset, int? length, CancellationToken cancellationToken)
    {
        // The offset is checked before cancellation, so a negative offset throws even on a
        // cancelled token.
        ArgumentOutOfRangeException.ThrowIfNegative(offset);
        cancellationToken.ThrowIfCancellationRequested();

        using (this._gate.EnterScope())
        {
            if (!this._attachments.TryGetValue((scope, attachment), out var content))
            {
                // A missing attachment is null, not an empty array, so absent and empty stay
                // apart.
                return ValueTask.FromResult<byte[]?>(null);
            }

            // An offset past the end is clamped to the length, giving an empty array rather than
            // throwing. The Min also keeps the value within int range before the cast.
            var from = (int)Math.Min(offset, content.Length);
            // A null length reads to the end: 10 bytes read from 4 with length 100 give 6. A
            // negative length makes AsSpan throw.
            var count = Math.Min(content.Length - from, length ?? int.MaxValue);

            return ValueTask.FromResult<byte[]?>(content.AsSpan(from, count).ToArray());
        }
    }

    /// <inheritdoc/>
    public ValueTask DeleteAttachmentAsync(string scope, Guid attachment, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using (this._gate.EnterScope())
        {
            this._attachments.Remove((scope, attachment));
        }

        return ValueTask.CompletedTask;
    }

    /// <inheritdoc/>
    public ValueTask DeleteAttachmentsAsync(string scope, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using (this._gate.EnterScope())
        {
            // Scopes here compare ignoring case, as the entries' keys do, so deleting a scope takes
            // its attachments with it. The keys are gathered into a list before any is removed.
            foreach (var key in this._attachments.Keys.Where(key => string.Equals(key.Scope, scope, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                this._attachments.Remove(key);
            }
        }

        return ValueTask.CompletedTask;
    }

    /// <inheritdoc/>
    public async ValueTask DeleteAsync(string scope, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using (this._gate.EnterScope())
        {
            // Removing a scope that was never written does nothing. Its attachments go in the
            // separate locked step below.
            this._scopes.Remove(scope);
        }

        await this.DeleteAttachmentsAsync(scope, cancellationToken).ConfigureAwait(false);
    }
}
