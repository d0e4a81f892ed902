using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Jalronor.Sdk.Desktop.Projects.Exchange;

/// <summary>
/// A single connection of an import in its neutral form: its name, where it was filed, its secrets,
/// and its details as they were written.
/// </summary>
internal sealed record ExchangeRecord
{
  public string? Name { get; init; }

  public string? Folder { get; init; }

  public bool Favorite { get; init; }

  public DateTimeOffset? CreatedAt { get; init; }

  /// <summary>
  /// Names of secrets still needed, without their values; unlike Secrets, this is declared
  /// non-nullable.
  /// </summary>
  public IReadOnlyList<string> MissingSecrets { get; init; }

  /// <summary>
  /// The secrets the details reference, keyed by the connection's own names.
  /// Present only when the document carried them.
  /// </summary>
  public IReadOnlyDictionary<string, string>? Secrets { get; init; }

  /// <summary>The details exactly as they appeared.</summary>
  public JsonElement Details { get; init; }
}
