using System.Diagnostics.CodeAnalysis;

namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>Four numbers; as a record so the domain rebuilds it with <c>with</c>.</summary>
internal sealed record BoundsRecord
{
    /// <summary>
    /// All four are required, so every initializer must set each value.
    /// </summary>
    public required int X { get; init; }

    public required int Y { get; init; }

    public required int Width { get; init; }

    public required int Height { get; init; }
}
