using System.ComponentModel;

namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>The channel updates are taken from.</summary>
[TypeConverter(typeof(DesktopUpdateChannelConverter))]
public enum DesktopUpdateChannel
{
    /// <summary>The releases.</summary>
    Stable = 0,

    /// <summary>The releases to try before they are stable.</summary>
    Beta,
}
