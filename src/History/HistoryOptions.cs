using System;

namespace Jalronor.Sdk.Desktop.History;

/// <summary>How a history keeps its entries and how it tells them apart.</summary>
public sealed record HistoryOptions<T> {
  /// <summary>The most recent entries kept per scope.</summary>
  public required int MaxPerScope { get; init; }
  /// <summary>The text an entry's item is searched by.</summary>
  public required Func<T, string> SearchText { get; init; }
  /// <summary>The key by which two distinct runs on the same item are told apart.</summary>
  public Func<T, string>? Key { get; init; }
}
