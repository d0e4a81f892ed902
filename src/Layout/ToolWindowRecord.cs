using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>What one tool window remembered of its placement.</summary>
/// <remarks>
/// The sizes are logical pixels.
/// </remarks>
internal sealed record ToolWindowRecord
{
	/// <summary>The edge of the editor the tool window is docked against.</summary>
	/// <remarks>
	/// Enums are written as their names, so renaming a ToolWindowSide member stops saved layouts
	/// from loading; being required, a missing side also fails deserialization.
	/// </remarks>
	public required ToolWindowSide Side { get; init; }

	/// <summary>Where the tool window is among those of its <see cref="Side"/>.</summary>
	public int Order { get; init; }

	/// <summary>Whether the tool window is open.</summary>
	public bool Open { get; init; }

	/// <summary>How much the tool window takes, in logical pixels.</summary>
	public required int Size { get; init; }

	/// <summary>How much it takes along the other axis, or <c>null</c> to take the default.</summary>
	public int? OtherAxisSize { get; init; }

	/// <summary>Its share of the area together with the other open tool windows of its <see cref="Side"/>, or <c>null</c> to take the default.</summary>
	public double? Share { get; init; }

	/// <summary>How the tool window is <see cref="ToolWindowMode">shaped</see>.</summary>
	/// <remarks>
	/// Entries saved without a mode load as Docked.
	/// </remarks>
	public ToolWindowMode Mode { get; init; } = ToolWindowMode.Docked;

	/// <summary>The rectangle the tool window occupies, or <c>null</c> when it occupies nothing yet.</summary>
	public BoundsRecord? Bounds { get; init; }
}
