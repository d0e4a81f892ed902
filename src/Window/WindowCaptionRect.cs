namespace Jalronor.Sdk.Desktop.Window;

/// <summary>
/// A screen rectangle that stays a window caption for the Windows non-client hit test, in device
/// pixels of the screen its window is on. Hangs the area's own name on the type, so it reads the
/// same wherever it is carried.
/// </summary>
public sealed record WindowCaptionRect
{
    /// <summary>The left edge, in device pixels of that screen.</summary>
    public required int X { get; init; }

    /// <summary>The top edge, in device pixels of that screen.</summary>
    public required int Y { get; init; }

    /// <summary>The width, in device pixels; greater than zero.</summary>
    public required int Width { get; init; }

    /// <summary>The height, in device pixels; greater than zero.</summary>
    public required int Height { get; init; }
}
