namespace Jalronor.Sdk.Desktop.Window;

/// <summary>
/// Turns a <see cref="WindowDragRegion"/> into the screen rectangles that stay captions for one
/// window: the left of the control box is kept, its right kept clear for the window's buttons.
/// Maths on their own, so it is testable.
/// </summary>
public static class WindowCaptionRects
{
    /// <summary>
    /// The width the window's drag area gives for the buttons on each side of it, in CSS pixels —
    /// the width of its <c>.window-buttons</c>.
    /// </summary>
    public const double WindowButtonsWidth = 132;

    /// <summary>
    /// The window's caption rectangles on a monitor of the given scale, in that monitor's device
    /// pixels: what is left of its control box after the hole that keeps the buttons clickable, or
    /// the whole of it where there is no hole between them.
    /// </summary>
    /// <param name="region">The drag area.</param>
    /// <param name="windowWidth">The window's width, in CSS pixels; start of the button holes.</param>
    /// <param name="scale">The monitor's scale; above zero.</param>
    /// <returns>The rectangles; those of no width or height left over.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="region"/> is null.</exception>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="scale"/> is no positive number.</exception>
    public static IReadOnlyList<WindowCaptionRect> Of(WindowDragRegion region, double windowWidth, double scale)
    {
        ArgumentNullException.ThrowIfNull(region);
        // The negated comparison also rejects NaN, which fails every comparison; infinity is
        // checked on its own because it passes "> 0".
        if (!(scale > 0) || double.IsInfinity(scale))
        {
            throw new ArgumentOutOfRangeException(
                nameof(scale), scale, "The scale of the monitor must be a number above zero.");
        }

        // The hole sits at the window's right edge and spans the full bar height. For example, an
        // 800-wide window puts it from 668 to 800.
        WindowDragArea buttons = new()
        {
            X = windowWidth - WindowButtonsWidth,
            Y = 0,
            Width = WindowButtonsWidth,
            Height = region.BarHeight
        };
        // The hole is cut in CSS pixels before scaling, so each piece is rounded once. The filter
        // drops slivers whose width or height comes to zero.
        return
        [
            .. region.Areas
                .SelectMany(area => WithoutHole(area, buttons))
                .Select(area => Scaled(area, scale))
                .Where(rect => rect.Width > 0 && rect.Height > 0)
        ];
    }

    /// <summary>
    /// What is left of an area once a hole is taken out of it, as up to four areas: above, below,
    /// to its left and to its right. The hole stays clear: no returned edge reaches into it.
    /// </summary>
    /// <param name="area">What to keep of.</param>
    /// <param name="hole">What is taken out; any height or width above zero.</param>
    /// <returns>The areas left of <paramref name="area"/>.</returns>
    private static IEnumerable<WindowDragArea> WithoutHole(WindowDragArea area, WindowDragArea hole)
    {
        double right = area.X + area.Width;
        double bottom = area.Y + area.Height;
        double holeRight = hole.X + hole.Width;
        double holeBottom = hole.Y + hole.Height;
        // An empty area, or one the hole does not touch, is returned whole.
        if (area.Width <= 0 || area.Height <= 0 || hole.X >= right || holeRight <= area.X
            || hole.Y >= bottom || holeBottom <= area.Y)
        {
            yield return area;
            yield break;
        }

        // The left and right pieces cover only the rows the hole spans, so they never overlap the
        // pieces above and below it.
        double bandTop = Math.Max(area.Y, hole.Y);
        double bandBottom = Math.Min(bottom, holeBottom);
        if (hole.Y > area.Y)
        {
            yield return area with { Height = hole.Y - area.Y };
        }

        if (holeBottom < bottom)
        {
            yield return area with { Y = holeBottom, Height = bottom - holeBottom };
        }

        if (hole.X > area.X)
        {
            yield return area with { Y = bandTop, Width = hole.X - area.X, Height = bandBottom - bandTop };
        }

        if (holeRight < right)
        {
            yield return area with
            {
                X = holeRight,
                Y = bandTop,
                Width = right - holeRight,
                Height = bandBottom - bandTop
            };
        }
    }

    /// <summary>
    /// The area as a device-pixel rectangle, its left and top rounded down and its right and bottom
    /// rounded up: grows outwards only.
    /// </summary>
    /// <param name="area">What to transform.</param>
    /// <param name="scale">The scale; above zero.</param>
    private static WindowCaptionRect Scaled(WindowDragArea area, double scale)
    {
        // Floor on the near edges and ceiling on the far ones means the rectangle never shrinks.
        // At scale 1.5, X 10.2 and width 4 give 15.3 and 21.3, which become 15 and 22, a width of
        // 7.
        int left = (int)Math.Floor(area.X * scale);
        int top = (int)Math.Floor(area.Y * scale);
        int right = (int)Math.Ceiling((area.X + area.Width) * scale);
        int bottom = (int)Math.Ceiling((area.Y + area.Height) * scale);
        return new WindowCaptionRect { X = left, Y = top, Width = right - left, Height = bottom - top };
    }
}
