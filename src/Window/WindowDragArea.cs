namespace Jalronor.Sdk.Desktop.Window;

/// <summary>
/// A rectangle of the window that starts its drag when pressed, in CSS pixels of the page: the
/// control box at its top. Hangs the area's own name on the type, so it reads the same wherever
/// it is carried.
/// </summary>
public sealed record WindowDragArea
{
    /// <summary>The left edge.</summary>
    public required double X { get; init; }

    /// <summary>The top edge.</summary>
    public required double Y { get; init; }

    /// <summary>The width; greater than zero.</summary>
    public required double Width { get; init; }

    /// <summary>The height; greater than zero.</summary>
    public required double Height { get; init; }

    /// <summary>
    /// Whether a point of the page is on this area — inclusive of its edges, exclusive of the far
    /// side, so areas that meet do not both contain their border.
    /// </summary>
    public bool Contains(double x, double y) => x >= X && x < X + Width && y >= Y && y < Y + Height;
}
