namespace Jalronor.Sdk.Desktop.History;

/// <summary>
/// One remembered item with its identity and how often it was produced.
/// </summary>
/// <typeparam name="T">The remembered item.</typeparam>
public sealed record HistoryEntry<T>
{
    /// <summary>
    /// The identity of the item; stable across re-creation and restart.
    /// </summary>
    public required Guid Id { get; init; }

    /// <summary>
    /// When the item was last produced, in UTC.
    /// </summary>
    public required DateTimeOffset LastRun { get; init; }

    /// <summary>
    /// How many times the item has been produced.
    /// </summary>
    public required int Runs { get; init; }

    /// <summary>
    /// The item itself.
    /// </summary>
    public required T Item { get; init; }

    /// <summary>
    /// Whether a product is kept for this item and can be opened.
    /// </summary>
    public required bool HasAttachment { get; init; }

    /// <summary>
    /// The identity of the kept product; <see langword="null"/> when <see cref="HasAttachment"/> is
    /// <see langword="false"/>.
    /// </summary>
    internal Guid? Attachment { get; init; }
}
