using System.Collections.Immutable;

namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>
/// Declares the window arrangement an application starts with: where its tool windows go, the
/// shares of its splits and its toggles, each either on all of the views or kept per view.
/// </summary>
public sealed class WindowLayoutDefaults
{
	private readonly Dictionary<string, ToolWindowPosition> _toolWindows = new(StringComparer.Ordinal);
	private readonly Dictionary<string, double> _splits = new(StringComparer.Ordinal);
	private readonly Dictionary<string, bool> _toggles = new(StringComparer.Ordinal);
	private readonly HashSet<string> _scopedToggles = new(StringComparer.Ordinal);

	/// <summary>
	/// A tool window and where it starts.
	/// </summary>
	///
	/// <param name="name">The name of the tool window.</param>
	///
	/// <exception cref="ArgumentException">The window has been declared already.</exception>
	public WindowLayoutDefaults ToolWindow(string name, ToolWindowPosition position)
	{
		ArgumentException.ThrowIfNullOrWhiteSpace(name);
		ArgumentNullException.ThrowIfNull(position);
		// A second declaration of the same window throws rather than replacing the first.
		if (!_toolWindows.TryAdd(name, position))
		{
			throw new ArgumentException($"The tool window '{name}' is already declared.", nameof(name));
		}
		return this;
	}

	/// <summary>
	/// The share of a split of a view as it starts, a value between zero and one.
	/// </summary>
	public WindowLayoutDefaults Split(string name, double share)
	{
		ArgumentException.ThrowIfNullOrWhiteSpace(name);
		// A later call for the same name replaces the share. The range is not checked here.
		_splits[name] = share;
		return this;
	}

	/// <summary>
	/// A part of the window that is the same on all of the views, and whether it starts on. A part
	/// declared earlier as kept per view is no longer so.
	/// </summary>
	public WindowLayoutDefaults Toggle(string name, bool on)
	{
		ArgumentException.ThrowIfNullOrWhiteSpace(name);
		_toggles[name] = on;
		// Toggle and ScopedToggle share one dictionary. The last call for a name decides both its
		// start value and whether it is kept per view.
		_scopedToggles.Remove(name);
		return this;
	}

	/// <summary>A part of the window (<see cref="Toggle"/>) kept per view, in the arrangement of each.</summary>
	public WindowLayoutDefaults ScopedToggle(string name, bool on)
	{
		ArgumentException.ThrowIfNullOrWhiteSpace(name);
		_toggles[name] = on;
		_scopedToggles.Add(name);
		return this;
	}

	/// <summary>
	/// The arrangement declared so far.
	/// </summary>
	public WindowArrangement ToArrangement()
	{
		var arrangement = WindowArrangement.Of(_toolWindows, null, _splits, [], _toggles);
		// The scoped set is copied, so declaring more toggles afterwards does not change an
		// arrangement already made.
		return arrangement with { ScopedToggles = _scopedToggles.ToImmutableHashSet(StringComparer.Ordinal) };
	}
}
