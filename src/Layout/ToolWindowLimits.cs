namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>The sizes a tool window may take on the side it is docked on.</summary>
public sealed record ToolWindowLimits
{
	/// <summary>The smallest a tool window may be.</summary>
	public required int Minimum { get; init; }

	/// <summary>The most it may take.</summary>
	public required int Maximum { get; init; }

	/// <summary>The size it takes when nothing has been stated of the size.</summary>
	public required int Default { get; init; }
}
