using System;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Localization;
using Jalronor.Sdk.Localization.Cultures;

namespace Jalronor.Sdk.Desktop.Settings;

/// <value>
/// The store backing the app's culture, in the settings the app keeps; it
/// keeps only the culture, and what else is kept is left alone.
/// </value>
/// <remarks>
/// The culture it answers is the wish that was kept, not the one in force:
/// a culture is not the program's to find, and the service resolves what was
/// kept against the placed translations.
/// </remarks>
/// <exception cref="ArgumentNullException">
/// When the store is <see langword="null" />.
/// </exception>
public sealed class DesktopSettingsCultureStore(
    IDesktopSettingsStore store, DesktopSettingsState state
) : ICultureStore {
    /// <summary>
    /// A missing store or state fails at construction, not at the first read or write.
    /// </summary>
    private readonly IDesktopSettingsStore _store = store
        ?? throw new ArgumentNullException(nameof(store));
    private readonly DesktopSettingsState _state = state
        ?? throw new ArgumentNullException(nameof(state));

    /// The culture that was kept, <see langword="null" /> when none.
    ///
    /// <param name="cancellationToken">Used to cancel reading it.</param>
    /// <returns>The culture.</returns>
    /// <exception cref="System.OperationCanceledException">
    /// If <paramref name="cancellationToken" /> is canceled.
    /// </exception>
    public async ValueTask<string> ReadAsync(
        CancellationToken cancellationToken = default) {
        DesktopSettings settings = await _store
            .ReadAsync(cancellationToken).ConfigureAwait(false);
        // This is the kept wish or null, never the resolved or installed culture.
        return settings.Culture;
    }

    /// Keeps a culture.
    ///
    /// <param name="cultureName">The culture to keep; not empty or blank.</param>
    /// <param name="cancellationToken">Used to cancel keeping it.</param>
    /// <returns>A task that completes when it is kept.</returns>
    /// <exception cref="System.ArgumentException">
    /// When <paramref name="cultureName" /> is empty or blank.
    /// </exception>
    /// <exception cref="System.OperationCanceledException">
    /// If <paramref name="cancellationToken" /> is canceled.
    /// </exception>
    public async ValueTask WriteAsync(
        string cultureName, CancellationToken cancellationToken = default) {
        // Blank names are refused here, although DesktopSettings would store them as none, so this
        // method cannot clear a choice.
        ArgumentException.ThrowIfNullOrWhiteSpace(cultureName);

        // Only Culture changes inside the update; everything else in the file is written back as
        // it was.
        DesktopSettings settings = await _store
            .UpdateAsync(current => current with { Culture = cultureName },
                cancellationToken).ConfigureAwait(false);
        // A write updates the shared state; a read leaves it alone.
        _state.Kept(settings);
    }
}
