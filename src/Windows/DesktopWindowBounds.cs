namespace Jalronor.Sdk.Desktop.Windows;

/*
 * Where a peer sits and how big it is, in the shell's own pixels.
 *
 * Four axis-aligned extents rightly derive equality, which is why a geometry refresh that changed nothing can wake nothing.
 */
public readonly record struct DesktopWindowBounds
{
    public required double X { get; init; }
    public required double Y { get; init; }
    public required double Width  { get; init; }
    public required double Height { get; init; }

    /*
     * Into a display's usable area, shrinking first and moving second: a window may be bigger than the screen it lands on, and then it must be fitted rather than left off an edge nobody can reach. A peer that already fits inside the area is left exactly where it was asked for, so the common case changes nothing.
     */
    public DesktopWindowBounds FitInto(DesktopWindowBounds area)
    {
        // Shrinking first keeps the clamp range valid: once width is at most area.Width, the upper
        // bound area.X + area.Width - width is never below area.X. For example, a 1200 wide window
        // in an area at X 0, 1000 wide becomes 1000 wide at X 0.
        var width  = Math.Min(Width, area.Width);
        var height = Math.Min(Height, area.Height);

        // A window at X 900, 300 wide, in that area is moved back to X 700 so its right edge meets
        // the area's edge.
        return new DesktopWindowBounds
        {
            X = Math.Clamp(X, area.X, area.X + area.Width - width),
            Y = Math.Clamp(Y, area.Y, area.Y + area.Height - height),

            Width  = width,
            Height = height
        };
    }
}
