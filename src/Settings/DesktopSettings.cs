using System;
using Jalronor.Sdk.Desktop.Updates;

namespace Jalronor.Sdk.Desktop.Settings;

/// The setting a desktop app keeps between runs.
///
/// <remarks>
/// A culture in force is allowed to be absent: when nothing has been chosen,
/// the wish is absent as well and
/// <see cref="System.Globalization.CultureInfo.InstalledUICulture"/>
/// answers, which is the culture in force, not an error.
/// </remarks>
/// <value>
/// The theme, the density, the chosen culture, and the update channel where
/// chosen.
/// </value>
public sealed record DesktopSettings {
    private readonly string _culture;

    /// Which theme to show.
    public required DesktopTheme Theme { get; init; }

    /// How dense the screens are.
    public required DesktopDensity Density { get; init; }

    /// <value>
    /// The culture that was chosen, <see langword="null" /> when nothing has
    /// been chosen and the one in force is to answer; trimmed, and an empty
    /// value answers <see langword="null" />.
    /// </value>
    public required string Culture {
        get => _culture;
        // Blank or whitespace collapses to null and anything else is trimmed: " fr-FR " keeps
        // "fr-FR", "  " means nothing chosen. A `with` copy runs this accessor again, so every
        // copy obeys the same rule.
        init => _culture = string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    /// <value>
    /// The update channel to follow, where chosen.
    /// </value>
    public required DesktopUpdateChannel UpdateChannel { get; init; }

    /// <value>
    /// Nothing chosen, for a first run: the system's theme, comfortable, no
    /// culture.
    /// </value>
    public static DesktopSettings Default { get; } = new() {
        Theme = DesktopTheme.System,
        Density = DesktopDensity.Comfortable,
        Culture = null,
        UpdateChannel = DesktopUpdateChannel.Stable
    };
}
