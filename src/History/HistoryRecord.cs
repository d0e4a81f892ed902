using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Jalronor.Sdk.Desktop.History;

/// <summary>One record read off disk: what a previous run said about one item, and when.</summary>
internal sealed record HistoryRecordEntry {
  /// <summary>The entry's key.</summary>
  public required Guid Id { get; init; }
  /// <summary>When the item last ran.</summary>
  public required DateTimeOffset LastRun { get; init; }
  /// <summary>How many past runs the record amounts to.</summary>
  public required int Runs { get; init; }
  /// <summary>Whether the record carries an attachment.</summary>
  public required bool HasAttachment { get; init; }
  /// <summary>The attachment's key, if any.</summary>
  public Guid? Attachment { get; init; }
  /// <summary>The item, exactly as written.</summary>
  public required JsonElement Item { get; init; }
}

/// <summary>The most recent past runs a scope holds.</summary>
internal sealed record HistoryRecord {
  /// <summary>A record with no entries.</summary>
  public static readonly HistoryRecord Empty = new() { Entries = [] };
  /// <summary>The entries found, most recent first.</summary>
  public required IReadOnlyList<HistoryRecordEntry> Entries { get; init; }
}
