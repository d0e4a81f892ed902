using System.Globalization;

namespace Jalronor.Sdk.Localization.Cultures;

/// <summary>Turns a wished culture into the culture in force among the translations the app has.</summary>
public interface ICultureSelection
{
    /// <summary>The culture in force for the wished <paramref name="name"/>.</summary>
    CultureInfo Resolve(string name);
}
