using System.Globalization;

namespace Jalronor.Sdk.Localization.Cultures;

/// <summary>Makes the kept culture the current UI culture.</summary>
/// <param name="store">Where the culture is kept.</param>
/// <param name="selection">Resolves the kept culture against the translations; without it, the kept culture is taken as it is.</param>
public sealed class StoredCultureSelection(ICultureStore store, ICultureSelection? selection = null)
{
    private readonly ICultureStore _store = store ?? throw new ArgumentNullException(nameof(store));

    /// <summary>
    /// Reads the kept culture and makes it the current UI culture; with none kept, or without a selection service a
    /// kept name that names no culture, nothing changes.
    /// </summary>
    public async ValueTask ReadAsync(CancellationToken cancellationToken)
    {
        string? name = await _store.ReadAsync(cancellationToken).ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(name))
        {
            return;
        }

        CultureInfo culture;
        try
        {
            culture = selection?.Resolve(name) ?? CultureInfo.GetCultureInfo(name);
        }
        catch (CultureNotFoundException) when (selection is null)
        {
            return;
        }

        CultureInfo.CurrentUICulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
    }
}
