using System;
using System.Linq;
namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>How big a tool window on a given side of the editor is and how either size of it bounds itself.</summary>
/// <remarks>
/// A tool window is kept from taking so much that the editor no longer has room: the editor keeps at least its
/// <i>editor minimum</i> along the axis the tool windows of a side take from it.
/// </remarks>
public static class ToolWindowSizing
{
	/// <summary>The smallest a tool window docked on a left or right side may be.</summary>
	public const int MinimumWidth = 180;

	/// <summary>The smallest a tool window docked on the bottom may be.</summary>
	public const int MinimumHeight = 120;

	/// <summary>The width the editor keeps at least beside tool windows docked on its left or right side.</summary>
	public const int EditorMinimumWidth = 480;

	/// <summary>The height the editor keeps at least above tool windows docked on its bottom.</summary>
	public const int EditorMinimumHeight = 200;

	/// <summary>The width a tool window docked on its side takes by default.</summary>
	public const int DefaultWidth = 280;

	/// <summary>The height a tool window docked on its bottom takes by default.</summary>
	public const int DefaultHeight = 268;

	/// <summary>The smallest a tool window docked on its <paramref name="side"/> may be.</summary>
	public static int MinimumOn(ToolWindowSide side) => IsUnder(side) ? MinimumHeight : MinimumWidth;

	/// <summary>The least the editor keeps along the axis the tool windows on <paramref name="side"/> take from it.</summary>
	public static int EditorMinimumOn(ToolWindowSide side) => IsUnder(side) ? EditorMinimumHeight : EditorMinimumWidth;

	/// <summary>The size a tool window docked on its <paramref name="side"/> takes when nothing has been stated of that size.</summary>
	public static int DefaultSizeOn(ToolWindowSide side) => IsUnder(side) ? DefaultHeight : DefaultWidth;

	/// <summary>The sizes a tool window on its <paramref name="side"/> may take within an <paramref name="area"/> that also holds the editor.</summary>
	/// <remarks>
	/// The maximum leaves the editor at least <paramref name="editorMinimum"/>, but is never below
	/// <paramref name="minimum"/>. The default is the <paramref name="side"/>’s default size, kept within these.
	/// </remarks>
	public static ToolWindowLimits LimitsWithin(ToolWindowSide side, int area, int minimum, int editorMinimum)
	{
		// Zero is accepted. The maximum then falls back to minimum.
		ArgumentOutOfRangeException.ThrowIfNegative(area);

		// Math.Max keeps Maximum at or above Minimum, so the Clamp below never gets bounds in the
		// wrong order. The editor then keeps less than editorMinimum when the area is small. For
		// example, 1000 - 480 = 520, but 600 - 480 = 120 is raised to a minimum of 180.
		int maximum = Math.Max(area - editorMinimum, minimum);
		// The side's default is fitted into these bounds. On the bottom with area 400, editor
		// minimum 200 and minimum 120, the maximum is 200, so the default of 268 becomes 200.
		return new ToolWindowLimits { Minimum = minimum, Maximum = maximum, Default = Math.Clamp(DefaultSizeOn(side), minimum, maximum) };
	}

	/// <summary>The sizes a tool window may take along a <paramref name="side"/> while nothing has been measured of the window: bounded on the one side only.</summary>
	public static ToolWindowLimits Unmeasured(ToolWindowSide side) => new() { Minimum = MinimumOn(side), Maximum = int.MaxValue, Default = DefaultSizeOn(side) };

	/// <summary>Whether the tool windows of the <paramref name="side"/> sit under the editor rather than beside it.</summary>
	/// <exception cref="ArgumentOutOfRangeException"><paramref name="side"/> is none of the known sides.</exception>
	public static bool IsUnder(ToolWindowSide side)
		=> side switch { ToolWindowSide.Left or ToolWindowSide.Right => false, ToolWindowSide.Bottom => true, _ => throw new ArgumentOutOfRangeException(nameof(side), side, "The side is none of the sides of the editor.") };
}
