using System.Diagnostics.CodeAnalysis;

namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>Column widths and hidden columns for one table.</summary>
internal sealed record TableRecord
{
    public required string Name { get; init; }

    /// <summary>
    /// Both collections may be null; check before reading them.
    /// </summary>
    public Dictionary<string, int>? Widths { get; init; }

    public List<string>? Hidden { get; init; }
}
