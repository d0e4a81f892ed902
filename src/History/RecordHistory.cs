using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.History;

/// <summary>Records an item in the <see cref="HistoryEntry{T}">entries</see> a scope keeps.</summary>
/// <typeparam name="T">The kind of item the surface keeps.</typeparam>
/// <param name="Scope">The key of the history the item is recorded in.</param>
/// <param name="Item">The item to remember.</param>
/// <param name="Attachment">The bytes kept with the item, if any.</param>
/// <remarks>It returns the accepted <see cref="HistoryEntry{T}"/>.</remarks>
[NotCountedAsFeature]
public sealed record RecordHistory<T>(string Scope, T Item, byte[]? Attachment = null) : ICommand<HistoryEntry<T>>;

/// <summary>Hands a <see cref="RecordHistory{T}"/> of one kind to its feature.</summary>
/// <typeparam name="T">The kind of item the surface keeps.</typeparam>
/// <param name="history">The execution of that kind's <see cref="ExecutionHistory{T}"/>.</param>
internal sealed class RecordHistoryHandler<T>(ExecutionHistory<T> history) : ICommandHandler<RecordHistory<T>, HistoryEntry<T>>
{
    /// <summary>Delegates to the <see cref="ExecutionHistory{T}.RecordAsync">feature's operation</see>.</summary>
    public async Task<HistoryEntry<T>> HandleAsync(RecordHistory<T> command, CancellationToken cancellationToken)
    {
        // A null command throws here, before its Scope or Item is read.
        ArgumentNullException.ThrowIfNull(command);

        // A present attachment, even an empty array, passes as memory over it; only a missing one
        // passes as null.
        return await history.RecordAsync(command.Scope, command.Item, AttachmentOf(command), cancellationToken).ConfigureAwait(false);
    }

    /// <summary>The record's attachment, read-only; <c>null</c> when it carries none.</summary>
    private static ReadOnlyMemory<byte>? AttachmentOf(RecordHistory<T> command) =>
        command.Attachment is { } attachment ? (ReadOnlyMemory<byte>?)attachment : null;
}
