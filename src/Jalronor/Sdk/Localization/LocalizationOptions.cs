namespace Jalronor.Sdk.Localization;

/// <summary>How the app is localized.</summary>
public sealed class LocalizationOptions
{
    /// <summary>The cultures the app offers; empty when it offers only the one in force.</summary>
    public IList<string> SupportedCultures { get; set; } = [];
}
