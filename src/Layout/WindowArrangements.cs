using System.Collections.Immutable;

namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>
/// One arrangement apiece for each view an application has, the parts of the window that are the
/// same on all of them (the toggles) kept with each. A scope of no arrangement is given the
/// <see cref="Default"/>.
/// </summary>
/// <remarks>
/// Built mostly by <see cref="WindowLayoutRecords"/> reading the window arrangement file.
/// </remarks>
public sealed class WindowArrangements
{
	/// <summary>
	/// Immutable with ordinal keys, so copies made by Saved and Without share what they do not
	/// change.
	/// </summary>
	private readonly ImmutableDictionary<string, WindowArrangement> _scopes;

	private WindowArrangements(WindowArrangement @default, ImmutableDictionary<string, WindowArrangement> scopes)
	{
		Default = @default;
		_scopes = scopes;
	}

	/// <summary>The arrangement of a view that has none, and of the parts of the window that are the same on all of them.</summary>
	public WindowArrangement Default { get; }

	/// <summary>The view scopes, each with its own arrangement.</summary>
	public IReadOnlyDictionary<string, WindowArrangement> Scopes => _scopes;

	/// <summary>
	/// Arrangements for some of the views, the other ones being given <paramref name="default"/>.
	/// </summary>
	///
	/// <param name="default">The arrangement of a view that has none, and of the window elements that are common to all of them.</param>
	/// <param name="scopes">One arrangement per view; an empty dictionary when none is given.</param>
	///
	/// <exception cref="ArgumentNullException">
	/// <paramref name="default"/> is <see langword="null"/>, or one of the arrangements is
	/// <see langword="null"/>.
	/// </exception>
	public static WindowArrangements Of(
		WindowArrangement @default, IReadOnlyDictionary<string, WindowArrangement>? scopes = null)
	{
		ArgumentNullException.ThrowIfNull(@default);
		// The keys are copied into an ordinal dictionary, whatever comparer the caller's
		// dictionary used.
		var copied = (scopes ?? ImmutableDictionary<string, WindowArrangement>.Empty)
			.ToImmutableDictionary(StringComparer.Ordinal);
		// Checked after copying, so a null arrangement is refused before any instance exists.
		if (copied.Values.Any(arrangement => arrangement is null))
		{
			throw new ArgumentNullException(nameof(scopes), "A scope has no arrangement.");
		}
		return new(@default, copied);
	}

	/// <summary>The arrangement of a view, or <see cref="Default"/> when it has none.</summary>
	public WindowArrangement For(string scope)
	{
		ArgumentNullException.ThrowIfNull(scope);
		// A scope with no arrangement of its own gets Default, never null.
		return _scopes.GetValueOrDefault(scope, Default);
	}

	/// <summary>
	/// A copy with an arrangement for a view, whose <see cref="WindowArrangement.AsDefaultAfter"/>
	/// the current <see cref="Default"/> becomes the new default.
	/// </summary>
	public WindowArrangements Saved(string scope, WindowArrangement arrangement)
	{
		ArgumentNullException.ThrowIfNull(scope);
		ArgumentNullException.ThrowIfNull(arrangement);
		// Derives the new default from the saved arrangement, the same way Kept.Save does in
		// WindowArrangementFile.
		return new(
			arrangement.AsDefaultAfter(Default),
			_scopes.SetItem(scope, arrangement));
	}

	/// <summary>A copy without the arrangement of a view.</summary>
	public WindowArrangements Without(string scope)
	{
		ArgumentNullException.ThrowIfNull(scope);
		// Returns this instance when the scope is absent, so a caller can tell nothing changed by
		// reference.
		return _scopes.ContainsKey(scope) ? new(Default, _scopes.Remove(scope)) : this;
	}
}
