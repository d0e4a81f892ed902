using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>
/// On-disk layout shape. <see cref="Default"/> holds the cross-scope defaults; <see cref="Scopes"/> maps scope-key
/// strings to per-scope overrides as opaque JSON blobs.
/// </summary>
internal sealed record WindowLayoutRecord
{
    public required WindowArrangementRecord Default { get; init; }

    /// <summary>
    /// Overrides stay raw JSON and round-trip without being bound to a typed shape here.
    /// </summary>
    public required Dictionary<string, System.Text.Json.JsonElement> Scopes { get; init; }
}
