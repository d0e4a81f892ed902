using System.Text.Json.Serialization.Metadata;

namespace Jalronor.Sdk.Desktop.Settings;

// A named section of persisted desktop settings and its JSON shape. The control
// center stores more than one block under one document without flattening their
// fields together, so every block names its own section. The JSON is written with
// the reflection-free source generator's metadata, so a settings document
// trims and Native AOT cleanly.
// The settings store's view of a section: its JSON holds this value under this
// name, read back as that value when the file predates the section.
internal sealed record DesktopSettingsSection<T> : IDesktopSettingsSection<T>
{
    /// <summary>
    /// The key a store files this section's value under. The in-memory store matches it ignoring
    /// case, so two sections differing only in case share one slot.
    /// </summary>
    public required string Name { get; init; }

    public required JsonTypeInfo<T> TypeInfo { get; init; }

    /// <summary>
    /// Returned when the store holds nothing for Name.
    /// </summary>
    public required T Default { get; init; }
}
