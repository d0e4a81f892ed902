using System.Collections.Generic;

namespace Jalronor.Sdk.Desktop.History;

/// <summary>A scope's entries, newest first, and whatever the scan had to move aside to read them.</summary>
internal sealed record HistoryReading<T> {
  /// <summary>The entries found, newest first.</summary>
  public required IReadOnlyList<HistoryEntry<T>> Entries { get; init; }
  /// <summary>The names, suffix and all, the scan moved aside as unreadable.</summary>
  public string MovedAside { get; init; }
}
