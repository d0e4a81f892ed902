namespace Jalronor.Sdk.Desktop.Files;

/// <summary>Name checks both surfaces share: a suggested name names a file alone, never carrying a directory or a
/// character a file's name may not carry.</summary>
internal static class FileName
{
    /// <param name="suggestedName">The name under scrutiny; <see langword="null"/>, empty or only
    /// <i>white-space</i> raises.</param>
    /// <param name="parameterName">The name the parameter carries at the call site.</param>
    /// <exception cref="ArgumentException"><paramref name="suggestedName"/> does not name a file
    /// alone.</exception>
    internal static void ThrowIfNotAFileName(string suggestedName, string parameterName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(suggestedName, parameterName);

        // "." and ".." come back unchanged from GetFileName, so they are refused by name. Both
        // slashes are checked because GetFileName on Unix keeps '\', and the invalid characters
        // differ by platform.
        if (suggestedName is "." or ".." || !string.Equals(Path.GetFileName(suggestedName), suggestedName, StringComparison.Ordinal)
            || suggestedName.IndexOfAny(['/', '\\']) >= 0 || suggestedName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            throw new ArgumentException($"'{suggestedName}' is not the name of a file alone.", parameterName);
        }
    }
}
