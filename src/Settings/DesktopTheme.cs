namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>The colours of the app.</summary>
public enum DesktopTheme
{
    /// <summary>As the system's.</summary>
    System,

    /// <summary>Light.</summary>
    Light,

    /// <summary>Dark.</summary>
    Dark,

    /// <summary>Light, with a light header too.</summary>
    LightWithLightHeader,
}
