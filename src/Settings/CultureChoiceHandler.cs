using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Localization;
using Jalronor.Sdk.Localization.Cultures;
using Microsoft.Extensions.Options;

namespace Jalronor.Sdk.Desktop.Settings;

/// Answers <see cref="CultureChoice"/> and keeps it when asked.
///
/// <value>
/// The settings it reads and keeps, the state to change, the way a culture is
/// resolved, the stored selection to make known, and the localisation options
/// to take the supported cultures from.
/// </value>
internal sealed class CultureChoiceHandler :
    IQueryHandler<GetCultureChoice, CultureChoice>,
    ICommandHandler<ChooseCulture> {
    private IDesktopSettingsStore _store;
    private DesktopSettingsState _state;
    private ICultureSelection _cultures;
    private StoredCultureSelection _stored;
    private IOptionsMonitor<LocalizationOptions> _options;

    public CultureChoiceHandler(
        IDesktopSettingsStore store,
        DesktopSettingsState state,
        ICultureSelection cultures,
        StoredCultureSelection stored,
        IOptionsMonitor<LocalizationOptions> options) {
        _store = store;
        _state = state;
        _cultures = cultures;
        _stored = stored;
        _options = options;
    }

    /// The choice the people made and the one in force.
    ///
    /// <param name="query">The question.</param>
    /// <param name="cancellationToken">Used to cancel reading the setting.</param>
    /// <returns>The record.</returns>
    /// <exception cref="System.ArgumentNullException">
    /// When <paramref name="query" /> is <see langword="null" />.
    /// </exception>
    /// <exception cref="System.OperationCanceledException">
    /// If <paramref name="cancellationToken" /> is canceled.
    /// </exception>
    public async Task<CultureChoice> HandleAsync(
        GetCultureChoice query,
        CancellationToken cancellationToken) {
        ArgumentNullException.ThrowIfNull(query, nameof(query));

        DesktopSettings settings = await _store
            .ReadAsync(cancellationToken).ConfigureAwait(false);
        string chosen = settings.Culture;
        // When nothing was chosen, the installed UI culture stands in as the name to resolve,
        // while Chosen is still reported as null.
        string name = chosen ?? CultureInfo.InstalledUICulture.Name;
        // Without a culture selection service, the name is reported as in force exactly as given,
        // unresolved.
        string inForce = _cultures?.Resolve(name).Name ?? name;
        IList<string> configured =
            _options?.CurrentValue.SupportedCultures ?? new List<string>();
        // An empty supported list still offers one culture, the one in force, so Offered is never
        // empty.
        IReadOnlyList<string> offered = configured.Count == 0
            ? new[] { inForce }
            : configured.ToArray();

        return new CultureChoice {
            Chosen = chosen,
            Offered = offered,
            InForce = inForce
        };
    }

    /// Keeps the culture the people choose, and makes it known.
    ///
    /// <param name="command">The culture to keep; not <see langword="null" />.</param>
    /// <param name="cancellationToken">Used to cancel keeping it.</param>
    /// <returns>A task that completes when it is kept and known.</returns>
    /// <exception cref="System.ArgumentNullException">
    /// When <paramref name="command" /> is <see langword="null" />.
    /// </exception>
    /// <exception cref="System.OperationCanceledException">
    /// If <paramref name="cancellationToken" /> is canceled.
    /// </exception>
    public async Task HandleAsync(
        ChooseCulture command,
        CancellationToken cancellationToken) {
        ArgumentNullException.ThrowIfNull(command, nameof(command));

        // Only Culture is replaced inside the store's update, so theme, density, channel and
        // unknown entries are written back as read. A blank culture is kept as none.
        DesktopSettings settings = await _store
            .UpdateAsync(current => current with { Culture = command.Culture },
                cancellationToken).ConfigureAwait(false);
        // The shared state takes the settings the update returned, not a fresh read.
        _state.Kept(settings);
        // Without a stored selection the choice is still kept, just not made known.
        if (_stored != null) {
            // This runs only after the update has completed, so the reread sees the culture just
            // written.
            await _stored.ReadAsync(cancellationToken).ConfigureAwait(false);
        }
    }
}
