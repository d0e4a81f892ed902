using System;
using System.Collections.Generic;
using Jalronor.Sdk.Desktop.Confirmations;
using static System.ArgumentException;
using System.Linq;

namespace Jalronor.Sdk.Desktop.DependencyInjection;

/// <summary>
/// Accumulates, at composition time, the confirmations a GUI asks that the person can ask the App not to
/// repeat. Each is declared once, here, with the factory that builds its message and the place where the
/// person turns the skip back on; the view then offers both ends of that, instead of declaring the same
/// confirmation twice.
/// </summary>
public sealed class DesktopConfirmationsBuilder
{
	readonly List<SkippableConfirmation> _skippable = [];

	internal DesktopConfirmationsBuilder() { }

	internal IReadOnlyList<SkippableConfirmation> Registered => _skippable;

	/// <summary>
	/// Declares a confirmation the person can ask Jalronor not to repeat, with the factory that builds its
	/// message and the setting where they turn the skip back on.
	/// </summary>
	/// <typeparam name="TLabels">The record that holds the May I ask you.... labels this host shows.</typeparam>
	/// <param name="confirmation">The confirmation declaration.</param>
	/// <param name="label">The text of the person's choice, naming the confirmation.</param>
	/// <param name="formerly">The older name of that choice, while it is marked obsolete.</param>
	/// <param name="hint">Where the person turns the skip back on; Null for none.</param>
	/// <exception cref="ArgumentNullException"><paramref name="confirmation"/> is Null.</exception>
	/// <exception cref="ArgumentException">The label is blank, or the confirmation is already registered, or
	/// it is a confirmation that cannot be skipped.</exception>
	public DesktopConfirmationsBuilder Skippable<TLabels>(DesktopConfirmation confirmation, string label, string formerly = null, string hint = null)
	{
		// Checks run before anything is added, so a rejected declaration leaves the list
		// unchanged.
		ArgumentNullException.ThrowIfNull(confirmation);
		ThrowIfNullOrWhiteSpace(label);

		// Omitting the hint is allowed, but a hint that is given may not be blank.
		if (hint != null)
		{
			ThrowIfNullOrWhiteSpace(hint);
		}

		// The key is what duplicates are found by, so a blank one is refused and reported against
		// the confirmation argument.
		ThrowIfNullOrWhiteSpace(confirmation.Key, nameof(confirmation));

		// Only confirmations declared Skippable may be registered; any other skipping kind throws
		// here at composition time, not when the dialog is shown.
		if (confirmation.Skipping != DesktopConfirmationSkipping.Skippable)
		{
			throw new System.ArgumentException("The confirmation '" + confirmation.Key + "' is declared " + confirmation.Skipping + ": an action that deletes or discards data is always asked, and cannot be registered as one that may be skipped.", nameof(confirmation));
		}

		// Keys compare with ordinal string equality, so keys differing only in case count as two
		// confirmations.
		if (_skippable.Any((SkippableConfirmation registered) => registered.Confirmation.Key == confirmation.Key))
		{
			throw new System.ArgumentException("The confirmation '" + confirmation.Key + "' is already registered.", nameof(confirmation));
		}

		// Only the labels type is stored, not an instance; the view resolves the texts from it.
		_skippable.Add(new SkippableConfirmation
		{
			Confirmation = confirmation,
			Labels = typeof(TLabels),
			Label = label,
			Formerly = formerly,
			Hint = hint
		});

		// Returns the builder so declarations can be chained.
		return this;
	}
}
