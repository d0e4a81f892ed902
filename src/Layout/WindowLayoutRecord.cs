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

internal sealed record WindowArrangementRecord
{
    public Dictionary<string, ToolWindowRecord>? ToolWindows { get; init; }

    public string? Maximized { get; init; }

    public Dictionary<string, double>? Splits { get; init; }

    public List<TableRecord>? Tables { get; init; }

    public Dictionary<string, bool>? Toggles { get; init; }
}

internal sealed record ToolWindowRecord
{
    /// <summary>
    /// Enums are written as their names, so renaming a ToolWindowSide member stops saved layouts
    /// from loading; being required, a missing side also fails deserialization.
    /// </summary>
    public required ToolWindowSide Side { get; init; }

    public int Order { get; init; }

    public bool Open { get; init; }

    public required int Size { get; init; }

    public int? OtherAxisSize { get; init; }

    public double? Share { get; init; }

    /// <summary>
    /// Entries saved without a mode load as Docked.
    /// </summary>
    public ToolWindowMode Mode { get; init; } = ToolWindowMode.Docked;

    public BoundsRecord? Bounds { get; init; }
}

internal sealed record TableRecord
{
    public required string Name { get; init; }

    public Dictionary<string, int>? Widths { get; init; }

    public List<string>? Hidden { get; init; }
}

internal sealed record BoundsRecord
{
    public required int X { get; init; }

    public required int Y { get; init; }

    public required int Width { get; init; }

    public required int Height { get; init; }
}
