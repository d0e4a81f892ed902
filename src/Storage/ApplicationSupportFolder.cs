namespace Jalronor.Sdk.Desktop.Storage;

/// <summary>
/// Where to put what an app keeps for itself that it did not choose itself, on a machine that allows paths at
/// all.
/// </summary>
public static class ApplicationSupportFolder
{
    /// <summary>
    /// Returns the app's own folder under the given library folder:
    /// <c>Library/Application Support/{id}</c>, each part keeping its name exactly as it is written.
    /// </summary>
    /// <param name="library">The library folder the app's folder is laid under.</param>
    /// <param name="applicationId">The identifier of the app, which must be the name of a single folder.</param>
    public static string Of(string library, string applicationId)
    {
        // Both arguments are checked before combining. A separator in the id would let
        // Path.Combine reach outside Application Support.
        ArgumentException.ThrowIfNullOrWhiteSpace(library);
        ThrowIfNotTheNameOfASingleFolder(applicationId);

        // One folder inside Application Support, named after the app.
        return Path.Combine(library, "Application Support", applicationId);
    }

    internal static void ThrowIfNotTheNameOfASingleFolder(string applicationId)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(applicationId);

        // Refuses the names that point at the folder itself or the one above it, and any that hold a path
        // separator: the whole of this writes under that one folder and nowhere else.
        if (applicationId is "." or ".." || applicationId.IndexOfAny(['/', '\\']) >= 0)
        {
            throw new ArgumentException("The identifier of the app is not the name of a single folder.", nameof(applicationId));
        }
    }
}
