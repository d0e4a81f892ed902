namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>The state of a section, read again when the settings are.</summary>
internal interface IDesktopSettingsSectionReading
{
    /// <summary>Reads the section from <paramref name="store"/> into its state.</summary>
    ValueTask ReadAsync(IDesktopSettingsStore store, CancellationToken cancellationToken);
}
