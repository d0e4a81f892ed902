namespace Jalronor.Sdk.Composition.Settings;

/// <summary>Describes an options class to the catalogue of settings.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class SettingAttribute : Attribute
{
    /// <summary>Whether the class is left out of the catalogue.</summary>
    public bool Excluded { get; set; }
}
