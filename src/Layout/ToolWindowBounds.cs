namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>
/// Aggregate root: where a tool window sits on the screen, in device-independent
/// pixels.
/// </summary>
/// <remarks>
/// Values flow out as snapshots; a change replaces the whole value returned by
/// <see cref="CentredIn"/> or <see cref="Within"/>, never a field of one, so a
/// concurrent reader never sees bounds drawn from two changes. The values stay
/// whole numbers end to end.
/// </remarks>
public sealed record ToolWindowBounds
{
    /// <summary>The narrowest a tool window may be, in device-independent pixels.</summary>
    public const int MinimumWidth = 180;

    /// <summary>The shortest a tool window may be, in device-independent pixels.</summary>
    public const int MinimumHeight = 120;

    /// <summary>The width a tool window asks for before it has been resized.</summary>
    public const int DefaultWidth = 600;

    /// <summary>The height a tool window asks for before it has been resized.</summary>
    public const int DefaultHeight = 400;

    /// <summary>The widest or tallest a tool window may be, as a share of the screen.</summary>
    public const int MaximumPercent = 90;

    /// <summary>The left edge.</summary>
    public required int X { get; init; }

    /// <summary>The top edge.</summary>
    public required int Y { get; init; }

    /// <summary>How wide the window sits.</summary>
    public required int Width { get; init; }

    /// <summary>How tall the window sits.</summary>
    public required int Height { get; init; }

    /// <summary>Where a window of the default size sits, in the middle of the given area.</summary>
    /// <remarks>
    /// Where the area is smaller than the window's floor, the floor wins: a window
    /// always opens whole, even if it then reaches past the screen's edge.
    /// </remarks>
    public static ToolWindowBounds CentredIn(int areaWidth, int areaHeight)
    {
        // Zero is allowed: an empty area gives the floor size, 180 by 120, at 0,0.
        ArgumentOutOfRangeException.ThrowIfNegative(areaWidth);
        ArgumentOutOfRangeException.ThrowIfNegative(areaHeight);
        // On 1920 by 1080, the cap is 1728 by 972, so the size is 600 by 400 at 660,340. On 100 by
        // 100, the floor gives 180 by 120.
        var width = Math.Min(DefaultWidth, Greatest(areaWidth, MinimumWidth));
        var height = Math.Min(DefaultHeight, Greatest(areaHeight, MinimumHeight));
        // X and Y can be negative here, such as -40 and -10 on a 100 by 100 area; Within pulls
        // them back to 0.
        return new ToolWindowBounds
            {
                X = (areaWidth - width) / 2,
                Y = (areaHeight - height) / 2,
                Width = width,
                Height = height,
            }
            .Within(areaWidth, areaHeight);
    }

    /// <summary>
    /// Clamps the bounds to a screen of the given area.
    /// </summary>
    /// <remarks>
    /// The size stays between the minimum and <see cref="MaximumPercent"/> of the
    /// area; the minimum wins where the area is too small for it. The position is
    /// then kept on the area wherever the size allows. Bounds that already fit come
    /// back unchanged.
    /// </remarks>
    public ToolWindowBounds Within(int areaWidth, int areaHeight)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(areaWidth);
        ArgumentOutOfRangeException.ThrowIfNegative(areaHeight);
        // Greatest never returns less than the minimum, so Clamp's lower bound never exceeds its
        // upper bound and Clamp never throws.
        var width = Math.Clamp(Width, MinimumWidth, Greatest(areaWidth, MinimumWidth));
        var height = Math.Clamp(Height, MinimumHeight, Greatest(areaHeight, MinimumHeight));
        // Without the floor at 0, a window wider than the area would give Clamp a negative upper
        // bound, and Clamp would throw.
        var x = Math.Clamp(X, 0, Math.Max(areaWidth - width, 0));
        var y = Math.Clamp(Y, 0, Math.Max(areaHeight - height, 0));
        // When nothing moved, the same instance comes back and no new record is built.
        return x == X && y == Y && width == Width && height == Height
            ? this
            : new ToolWindowBounds { X = x, Y = y, Width = width, Height = height };
    }

    /// <summary>The widest a side may be on a screen of the given length.</summary>
    private static int Greatest(int length, int minimum) =>
        Math.Max(length * MaximumPercent / 100, minimum);
}
