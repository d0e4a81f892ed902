namespace Jalronor.Sdk.Desktop.Credentials;

/// <summary>
/// Where the user keeps AWS's own configuration: a <c>credentials</c> file and a <c>config</c>
/// file.
/// </summary>
/// <remarks>
/// The paths, not the files: whether they exist is for the reader to find out, and they need not
/// be in the same folder.
/// </remarks>
public sealed record AwsConfigurationFiles
{
    /// <summary>
    /// Where the user keeps them, as the process' environment has it.
    /// </summary>
    public static AwsConfigurationFiles OfTheUser { get => Of(Environment.GetEnvironmentVariable); }

    /// <summary>
    /// Where the files are, given a way of reading the environment variables that may name them;
    /// a file no variable names is had from the <c>.aws</c> folder of the user's profile.
    /// </summary>
    public static AwsConfigurationFiles Of(Func<string, string?> environment)
    {
        ArgumentNullException.ThrowIfNull(environment);

        // The folder is reckoned even when both variables name a file, though it is used only for
        // a file that no variable names.
        var directory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            ".aws");

        // An unset, empty or whitespace-only variable names nothing, so the default under .aws is
        // used. A named path is trimmed, so " /x/creds " gives "/x/creds".
        return new() {
            CredentialsFile = Named(environment("AWS_SHARED_CREDENTIALS_FILE")) ?? Path.Combine(directory, "credentials"),
            ConfigFile = Named(environment("AWS_CONFIG_FILE")) ?? Path.Combine(directory, "config"),
        };
    }

    /// <summary>
    /// Where the files are when both live in the <paramref name="folder"/> one names.
    /// </summary>
    public static AwsConfigurationFiles In(string folder)
    {
        // A null, empty or blank folder is thrown at once, so no path is ever made from a blank
        // folder.
        ArgumentException.ThrowIfNullOrWhiteSpace(folder);

        return new() {
            CredentialsFile = Path.Combine(folder, "credentials"),
            ConfigFile = Path.Combine(folder, "config"),
        };
    }

    private static string? Named(string? path) => string.IsNullOrWhiteSpace(path) ? null : path.Trim();

    /// <summary>
    /// The path of AWS's <c>credentials</c> file.
    /// </summary>
    public required string CredentialsFile { get; init; }

    /// <summary>
    /// The path of AWS's <c>config</c> file.
    /// </summary>
    public required string ConfigFile { get; init; }
}
