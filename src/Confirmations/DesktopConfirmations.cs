using Jalronor.Sdk.Desktop.Settings;

namespace Jalronor.Sdk.Desktop.Confirmations;

/// <summary>
/// The confirmations the app declared skippable, and the skips the person keeps in the <c>confirmations</c>
/// section of the settings, changed one at a time.
/// </summary>
public sealed class DesktopConfirmations
{
    private readonly IReadOnlyList<SkippableConfirmation> _skippable;
    private readonly IDesktopSettingsStore _store;
    private readonly IDesktopSettingsSection<KeptConfirmations> _section;
    private readonly DesktopSettingsSectionState<KeptConfirmations> _state;
    private readonly SemaphoreSlim _keeping = new(1, 1);

    /// <summary>Initializes the confirmations over what was declared and where the skips are kept.</summary>
    public DesktopConfirmations(
        IReadOnlyList<SkippableConfirmation> skippable,
        IDesktopSettingsStore store,
        IDesktopSettingsSection<KeptConfirmations> section,
        DesktopSettingsSectionState<KeptConfirmations> state)
    {
        ArgumentNullException.ThrowIfNull(skippable);
        ArgumentNullException.ThrowIfNull(store);
        ArgumentNullException.ThrowIfNull(section);
        ArgumentNullException.ThrowIfNull(state);
        _skippable = skippable;
        _store = store;
        _section = section;
        _state = state;
    }

    /// <summary>The declared confirmations and those skipped now.</summary>
    public async Task<DesktopConfirmationChoices> ChoicesAsync(CancellationToken cancellationToken)
    {
        KeptConfirmations kept = await _state.ReadAsync(_store, cancellationToken).ConfigureAwait(false);
        return new()
        {
            Confirmations = _skippable,
            Skipped = [.. _skippable.Select(declared => declared.Confirmation.Key).Where(kept.Skipped.Contains)],
        };
    }

    /// <summary>Keeps whether the confirmation of <paramref name="key"/> is skipped.</summary>
    /// <exception cref="ArgumentException">The key was not declared skippable.</exception>
    public async Task KeepAsync(string key, bool skipped, CancellationToken cancellationToken)
    {
        if (!_skippable.Any(declared => declared.Confirmation.Key == key))
        {
            throw new ArgumentException("The confirmation '" + key + "' was not declared skippable.", nameof(key));
        }

        await _keeping.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            KeptConfirmations kept = await _state.ReadAsync(_store, cancellationToken).ConfigureAwait(false);
            KeptConfirmations next = kept.With(key, skipped);
            await _store.WriteSectionAsync(_section, next, cancellationToken).ConfigureAwait(false);
            _state.Kept(next);
        }
        finally
        {
            _keeping.Release();
        }
    }
}
