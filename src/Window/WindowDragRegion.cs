namespace Jalronor.Sdk.Desktop.Window;

/// <summary>
/// The parts of the window that start its drag when pressed: the control box at its top. Hangs
/// the region's own name on the type, so it reads the same wherever it is carried.
/// </summary>
public sealed record WindowDragRegion
{
    /// <summary>The region before any has been reported: nothing of the window starts a drag.</summary>
    public static readonly WindowDragRegion Empty = new() { BarHeight = 40, Areas = [] };

    /// <summary>The height of the control box, in CSS pixels — its areas' height.</summary>
    public required double BarHeight { get; init; }

    /// <summary>The areas of the box, none overlapping.</summary>
    public required IReadOnlyList<WindowDragArea> Areas { get; init; }

    /// <summary>Whether a point of the page is on one of the areas.</summary>
    public bool Contains(double x, double y) => Areas.Any(area => area.Contains(x, y));
}
