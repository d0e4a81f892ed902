namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>How closely the app lays its controls.</summary>
public enum DesktopDensity
{
    /// <summary>With room.</summary>
    Comfortable,

    /// <summary>Closely.</summary>
    Compact,
}
