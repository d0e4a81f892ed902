/*
 * One entry read from a record file, keyed by its starting line; the JSON readers set either
 * Record or Fault, with Detail for parse errors.
 */
using System.Text.Json;

namespace Jalronor.Sdk.Desktop.Records;

public sealed record RecordFileEntry
{
    public required int Line { get; init; }

    public JsonElement? Record { get; init; }

    public IReadOnlyList<string>? Cells { get; init; }

    public IReadOnlyList<string>? Header { get; init; }

    public RecordFileFault? Fault { get; init; }

    public string? Detail { get; init; }
}
