namespace Jalronor.Sdk.Desktop.Credentials;

/// <summary>
/// The profiles AWS declares among the files a user keeps them in - the sections of their
/// <c>credentials</c> file, and the <c>default</c> and <c>profile</c> sections of their
/// <c>config</c> file.
/// </summary>
public sealed class AwsProfileNames : IAwsProfileNames
{
    /// <summary>
    /// Where the user's AWS configuration is to be had.
    /// </summary>
    /// <param name="files">Where the user keeps it.</param>
    public AwsProfileNames(AwsConfigurationFiles files)
    {
        ArgumentNullException.ThrowIfNull(files);

        _files = files;
    }

    /// <summary>
    /// The profiles the user's files declare, each once and in ordinal order; none for a file
    /// that cannot be read.
    /// </summary>
    public async Task<IReadOnlyList<string>> ListAsync(CancellationToken cancellationToken)
    {
        // A file that is missing or cannot be read gives no sections, and the other file is still
        // listed. Cancellation is not caught and ends the whole list.
        var credentials = await SectionsAsync(_files.CredentialsFile, cancellationToken).ConfigureAwait(false);
        var configurations = await SectionsAsync(_files.ConfigFile, cancellationToken).ConfigureAwait(false);

        var names = new List<string>();

        // Credentials sections are taken as they stand, but config sections count only as default
        // or "profile x". Blank names are dropped, and a name found in both files appears once.
        // The comparison is ordinal, so "Dev" and "dev" are both kept.
        names.AddRange(credentials
            .Concat(configurations.Select(ProfileOf).OfType<string>())
            .Where(name => name.Length > 0)
            .Distinct(StringComparer.Ordinal)
            .Order(StringComparer.Ordinal));

        return names.AsReadOnly();
    }

    /// <summary>
    /// The profile a section of the <c>config</c> file declares: <c>default</c> itself, or the
    /// trimmed name after <c>profile </c>; none for any other section.
    /// </summary>
    private static string? ProfileOf(string section)
    {
        if (section == "default")
            return section;

        const string Named = "profile ";

        // The prefix must be followed by a space, so "profilex" declares nothing, while "profile
        // x" gives "x".
        return section.StartsWith(Named, StringComparison.Ordinal) ? section[Named.Length..].Trim() : null;
    }

    private static async Task<IReadOnlyList<string>> SectionsAsync(string path, CancellationToken cancellationToken)
    {
        string[] lines;

        try
        {
            lines = await File.ReadAllLinesAsync(path, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return Array.Empty<string>();
        }

        var names = new List<string>();

        names.AddRange(lines
            .Select(line => line.Trim())
            .Where(line => line.Length > 2 && line[0] is '[' && line[^1] is ']')
            .Select(line => line[1..^1].Trim()));
        
        return names.AsReadOnly();
    }

    private readonly AwsConfigurationFiles _files;
}
