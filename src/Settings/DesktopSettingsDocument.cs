using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Jalronor.Sdk.Desktop.Updates;

namespace Jalronor.Sdk.Desktop.Settings;

/// <value>
/// Reads and writes a <see cref="DesktopSettings"/> to and from a JSON object,
/// over a document that keeps what was not asked for.
/// </value>
/// <remarks>
/// The theme and the density are read in every spelling they have been written
/// in: <c>"System"</c> and <c>"system"</c>, <c>"LightWithLightHeader"</c> and
/// <c>"light-header"</c>. A value that is not known at all is read as the
/// default. An absent, unnamed, or blank culture is no culture chosen.
/// </remarks>
internal static class DesktopSettingsDocument {
    private const string Theme = "theme";
    private const string Density = "density";
    private const string Culture = "culture";
    private const string UpdateChannel = "updateChannel";

    /// <summary>
    /// Matching ignores case, so only spellings that differ beyond case need their own entry;
    /// "light-header" is the one alias.
    /// </summary>
    private static readonly (string Name, DesktopTheme Theme)[] Themes = [
        (nameof(DesktopTheme.System), DesktopTheme.System),
        (nameof(DesktopTheme.Light), DesktopTheme.Light),
        (nameof(DesktopTheme.Dark), DesktopTheme.Dark),
        (nameof(DesktopTheme.LightWithLightHeader), DesktopTheme.LightWithLightHeader),
        ("light-header", DesktopTheme.LightWithLightHeader)
    ];

    private static readonly (string Name, DesktopDensity Density)[] Densities = [
        (nameof(DesktopDensity.Comfortable), DesktopDensity.Comfortable),
        (nameof(DesktopDensity.Compact), DesktopDensity.Compact)
    ];

    private static readonly (string Name, DesktopUpdateChannel Channel)[]
        Channels = [
            (nameof(DesktopUpdateChannel.Stable), DesktopUpdateChannel.Stable),
            (nameof(DesktopUpdateChannel.Beta), DesktopUpdateChannel.Beta)
        ];

    /// What a document says, what is missing answered by
    /// <see cref="DesktopSettings.Default" />.
    ///
    /// <param name="document">The document.</param>
    /// <returns>The settings.</returns>
    public static DesktopSettings Read(JsonObject document) {
        DesktopSettings defaults = DesktopSettings.Default;

        return new DesktopSettings {
            Theme = Named(
                TextOf(document, Theme), Themes, defaults.Theme),
            Density = Named(
                TextOf(document, Density), Densities, defaults.Density),
            Culture = TextOf(document, Culture),
            UpdateChannel = Named(
                TextOf(document, UpdateChannel),
                Channels, defaults.UpdateChannel)
        };
    }

    /// What the document is after matching settings are written into it,
    /// every other thing left as it was.
    ///
    /// <param name="document">The document.</param>
    /// <param name="settings">The settings.</param>
    /// <returns>A copy with the settings written in.</returns>
    public static JsonObject Write(JsonObject document, DesktopSettings settings) {
        JsonObject copy = Copy(document);
        // Enums are written by their member names, e.g. "LightWithLightHeader", a spelling the
        // tables above read back.
        Put(copy, Theme, JsonValue.Create(settings.Theme.ToString()));
        Put(copy, Density, JsonValue.Create(settings.Density.ToString()));
        // No culture removes the key instead of writing a JSON null.
        Put(copy, Culture, settings.Culture is null
            ? null : JsonValue.Create(settings.Culture));
        Put(copy, UpdateChannel,
            JsonValue.Create(settings.UpdateChannel.ToString()));

        return copy;
    }

    /// A desktop's own piece of settings, what the document says under the
    /// section's own name, the default where it says nothing or says it in a
    /// shape the section does not have.
    ///
    /// <typeparam name="T">The shape of the piece.</typeparam>
    /// <param name="document">The document.</param>
    /// <param name="section">The section.</param>
    /// <returns>The piece.</returns>
    public static T ReadSection<T>(JsonObject document,
                                   IDesktopSettingsSection<T> section) {
        JsonNode node = Find(document, section.Name);
        if (node is null) {
            return section.Default;
        }

        try {
            // A JSON null deserializes to null and answers the default.
            return node.Deserialize(section.TypeInfo) ?? section.Default;
        }
        catch (System.Text.Json.JsonException) {
            return section.Default;
        }
    }

    /// What the document is after a desktop's own piece of settings is
    /// written into it under its own section's name, every other thing left as
    /// it was.
    ///
    /// <typeparam name="T">The shape of the piece.</typeparam>
    /// <param name="document">The document.</param>
    /// <param name="section">The section.</param>
    /// <param name="value">The piece.</param>
    /// <returns>A copy with the piece written in.</returns>
    public static JsonObject WriteSection<T>(JsonObject document,
                                             IDesktopSettingsSection<T> section,
                                             T value) {
        JsonObject copy = Copy(document);
        Put(copy, section.Name, System.Text.Json.JsonSerializer.SerializeToNode(
            value, section.TypeInfo));
        return copy;
    }

    /// <summary>
    /// Write and WriteSection work on a deep copy, so the caller's document is never changed.
    /// </summary>
    private static JsonObject Copy(JsonObject document)
        => (JsonObject)document.DeepClone();

    /// <summary>
    /// An exact key wins; otherwise the first key equal ignoring case, in document order. With no
    /// match the default pair's Value is null.
    /// </summary>
    private static JsonNode Find(JsonObject document, string key) => document.TryGetPropertyValue(key, out JsonNode exact)
            ? exact
            : document
                .FirstOrDefault(property => string.Equals(
                    property.Key, key, StringComparison.OrdinalIgnoreCase))
                .Value;

    /// <summary>
    /// Only a JSON string gives text; a number, bool, object, array or null gives null and so the
    /// default.
    /// </summary>
    private static string TextOf(JsonObject document, string key)
        => Find(document, key) is JsonValue value
            && value.TryGetValue<string>(out string text)
            ? text : null;

    private static TValue Named<TValue>(string text,
                                        (string Name, TValue Value)[] names,
                                        TValue otherwise) {
        // Trimmed first, so " dark " matches Dark; null matches nothing and answers otherwise.
        string wanted = text?.Trim();
        foreach ((string Name, TValue Value) candidate in names) {
            if (string.Equals(candidate.Name, wanted,
                    StringComparison.OrdinalIgnoreCase)) {
                return candidate.Value;
            }
        }

        return otherwise;
    }

    private static void Put(JsonObject document, string key, JsonNode value) {
        // Keys differing from this one only by case, such as "Theme" for "theme", are dropped so
        // the document keeps a single spelling. The list is built first because the object changes
        // inside the loop.
        foreach (string stale in document
                     .Select(property => property.Key)
                     .Where(name => !string.Equals(
                         name, key, StringComparison.Ordinal)
                         && string.Equals(
                             name, key, StringComparison.OrdinalIgnoreCase))
                     .ToList()) {
            document.Remove(stale);
        }

        // A null value removes the key instead of storing JSON null.
        if (value is null) {
            document.Remove(key);
        }
        else {
            document[key] = value;
        }
    }
}
