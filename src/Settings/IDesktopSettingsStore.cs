namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>Keeps the settings of the app and the sections other parts keep beside them.</summary>
public interface IDesktopSettingsStore
{
    /// <summary>The settings kept; the defaults where none are.</summary>
    ValueTask<DesktopSettings> ReadAsync(CancellationToken cancellationToken);

    /// <summary>Changes the settings as a whole, one change at a time, and answers them as changed.</summary>
    ValueTask<DesktopSettings> UpdateAsync(Func<DesktopSettings, DesktopSettings> change, CancellationToken cancellationToken);

    /// <summary>The value of a section; its default where it is absent or does not fit.</summary>
    ValueTask<T> ReadSectionAsync<T>(IDesktopSettingsSection<T> section, CancellationToken cancellationToken);

    /// <summary>Replaces the value of a section, leaving every other key as it is.</summary>
    ValueTask WriteSectionAsync<T>(IDesktopSettingsSection<T> section, T value, CancellationToken cancellationToken);
}
