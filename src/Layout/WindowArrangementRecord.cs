namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>
/// One scope of the window arrangement file as the disk holds it (<see cref="WindowLayoutRecords"/>):
/// the window, splits and tables of the view that belong to it, the parts of the window that are on
/// all of the views.
/// </summary>
internal sealed record WindowArrangementRecord
{
	/// <summary>
	/// Each member may be absent from a scope's document and is then null.
	/// </summary>
	public Dictionary<string, ToolWindowRecord>? ToolWindows { get; init; }
	public string? Maximized { get; init; }
	public Dictionary<string, double>? Splits { get; init; }
	public List<TableRecord>? Tables { get; init; }
	public Dictionary<string, bool>? Toggles { get; init; }
}
