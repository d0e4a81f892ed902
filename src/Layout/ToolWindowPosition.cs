namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>Where and how one tool window of the arrangement is placed.</summary>
public sealed record ToolWindowPosition
{
	/// <summary>The edge of the window the tool window is docked along.</summary>
	public required ToolWindowSide Side { get; init; }

	/// <summary>Which of the side’s tool windows this is.</summary>
	public int Order { get; init; }

	/// <summary>Whether this tool window is taking area in its arrangement.</summary>
	public bool IsOpen { get; init; }

	/// <summary>How many logical pixels this tool window takes, at its <see cref="Mode">shown shape</see>.</summary>
	public required int Size { get; init; }

	/// <summary>How many logical pixels the tool window takes along the other axis, or <c>null</c> to take <see cref="ToolWindowSizing.DefaultSizeOn">the default</see>.</summary>
	public int? OtherAxisSize { get; init; }

	/// <summary>Its share of the area together with the other open tool windows of its <see cref="Side">side</see>, or <c>null</c> to take the default.</summary>
	public double? Share { get; init; }

	/// <summary>How this tool window is <see cref="ToolWindowMode">shaped</see>.</summary>
	public ToolWindowMode Mode { get; init; }

	/// <summary>
	/// The rectangle this tool window occupies, or <c>null</c> when it occupies nothing yet.
	/// </summary>
	public ToolWindowBounds? Bounds { get; init; }
}
