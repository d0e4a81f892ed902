using System.Text.Json.Serialization.Metadata;

namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>A typed block kept under one key of the settings.</summary>
/// <typeparam name="T">The value of the block.</typeparam>
public interface IDesktopSettingsSection<T>
{
    /// <summary>The key it is kept under.</summary>
    string Name { get; }

    /// <summary>How its value is written.</summary>
    JsonTypeInfo<T> TypeInfo { get; }

    /// <summary>Its value while none is kept.</summary>
    T Default { get; }
}
