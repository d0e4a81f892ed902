namespace Jalronor.Sdk.Desktop.History;

/// <summary>Resolves the composed history of a name, the history being unique per name</summary>
internal sealed class HistoryByName {
	private IEnumerable<IHistoryScopes> histories;

	public HistoryByName(IEnumerable<IHistoryScopes> histories) => this.histories = histories;

	/// <summary>Gets the history composed as the name, raising when none was composed</summary>
	/// <param name="name">The name of the history to resolve</param>
	/// <returns>The composed history</returns>
	public IHistoryScopes Of(string name) {
		// A null name throws here rather than silently matching nothing.
		ArgumentNullException.ThrowIfNull(name);

		// The comparison is ordinal and ignores case, so "Runs" and "runs" resolve alike. The
		// first match wins, and the list is scanned on every call.
		return histories.FirstOrDefault(history => string.Equals(history.Name, name, StringComparison.OrdinalIgnoreCase))
			?? throw new InvalidOperationException($"No history was composed as '{name}': compose it with AddDesktopHistory or AddInMemoryDesktopHistory.");
	}
}
