using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>Lays window arrangements out on the records of <c>window-layout.json</c>, and reads them back over the declared arrangement.</summary>
internal static class WindowLayoutRecords
{
    /// <summary>How one scope is written.</summary>
    public static JsonTypeInfo<WindowArrangementRecord> Scope => WindowLayoutJsonContext.Default.WindowArrangementRecord;

    /// <summary>Whether a file read holds both its parts.</summary>
    public static bool Accepts(WindowLayoutRecord record) => record is { Default: not null, Scopes: not null };

    /// <summary>The record of every arrangement.</summary>
    public static WindowLayoutRecord Write(WindowArrangements whole)
    {
        ArgumentNullException.ThrowIfNull(whole);
        return Write(whole.Default, whole.Scopes.ToDictionary(
            scope => scope.Key, scope => JsonSerializer.SerializeToElement(RecordOf(scope.Value), Scope), StringComparer.Ordinal));
    }

    /// <summary>The record of the default arrangement and of the scopes as written already.</summary>
    public static WindowLayoutRecord Write(WindowArrangement @default, IReadOnlyDictionary<string, JsonElement> scopes) => new()
    {
        Default = RecordOf(@default),
        Scopes = new(scopes, StringComparer.Ordinal),
    };

    /// <summary>Every arrangement of a record, over the declared one; a scope that cannot be read is left out.</summary>
    public static WindowArrangements Read(WindowLayoutRecord record, WindowArrangement declared) => WindowArrangements.Of(
        DefaultOf(record, declared),
        record.Scopes
            .Select(scope => (scope.Key, Arrangement: ScopeOf(scope.Value, declared, Scope)))
            .Where(scope => scope.Arrangement is not null)
            .ToDictionary(scope => scope.Key, scope => scope.Arrangement!, StringComparer.Ordinal));

    /// <summary>The default arrangement of a record, over the declared one.</summary>
    public static WindowArrangement DefaultOf(WindowLayoutRecord record, WindowArrangement declared) =>
        ArrangementOf(record.Default).ConformedTo(declared);

    /// <summary>The arrangement of one scope as written, over the declared one; null when it cannot be read.</summary>
    public static WindowArrangement? ScopeOf(JsonElement element, WindowArrangement declared, JsonTypeInfo<WindowArrangementRecord> typeInfo)
    {
        try
        {
            return element.Deserialize(typeInfo) is { } record ? ArrangementOf(record).ConformedTo(declared) : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>The record of one arrangement.</summary>
    public static WindowArrangementRecord RecordOf(WindowArrangement arrangement) => new()
    {
        ToolWindows = arrangement.ToolWindows.ToDictionary(window => window.Key, window => new ToolWindowRecord
        {
            Side = window.Value.Side,
            Order = window.Value.Order,
            Open = window.Value.IsOpen,
            Size = window.Value.Size,
            OtherAxisSize = window.Value.OtherAxisSize,
            Share = window.Value.Share,
            Mode = window.Value.Mode,
            Bounds = window.Value.Bounds is { } bounds
                ? new BoundsRecord { X = bounds.X, Y = bounds.Y, Width = bounds.Width, Height = bounds.Height }
                : null,
        }, StringComparer.Ordinal),
        Maximized = arrangement.Maximized,
        Splits = arrangement.Splits.ToDictionary(StringComparer.Ordinal),
        Tables = [.. arrangement.TablesByUse.Select(table => new TableRecord
        {
            Name = table,
            Widths = arrangement.Columns.GetValueOrDefault(table)?.ToDictionary(StringComparer.Ordinal),
            Hidden = arrangement.HiddenColumns.GetValueOrDefault(table)?.ToList(),
        })],
        Toggles = arrangement.Toggles.ToDictionary(StringComparer.Ordinal),
    };

    private static WindowArrangement ArrangementOf(WindowArrangementRecord record) => WindowArrangement.Of(
        (record.ToolWindows ?? []).Select(window => KeyValuePair.Create(window.Key, new ToolWindowPosition
        {
            Side = window.Value.Side,
            Order = window.Value.Order,
            IsOpen = window.Value.Open,
            Size = window.Value.Size,
            OtherAxisSize = window.Value.OtherAxisSize,
            Share = window.Value.Share,
            Mode = window.Value.Mode,
            Bounds = window.Value.Bounds is { } bounds
                ? new ToolWindowBounds { X = bounds.X, Y = bounds.Y, Width = bounds.Width, Height = bounds.Height }
                : null,
        })),
        record.Maximized,
        record.Splits ?? [],
        (record.Tables ?? []).Select(table => (table.Name, (IEnumerable<KeyValuePair<string, int>>?)table.Widths, (IEnumerable<string>?)table.Hidden)),
        record.Toggles ?? []);
}
