namespace Jalronor.Sdk.Desktop.Credentials;

/// <summary>
/// How an AWS credential is had - its source, and the profile, access key id and region that go
/// with it.
/// </summary>
public sealed record AwsCredentialSettings
{
    /// <summary>
    /// Where the credential is had from.
    /// </summary>
    public required AwsCredentialSource Source { get; init; }

    /// <summary>
    /// The name of the profile drawn from, when the source is a profile.
    /// </summary>
    public string? Profile { get; init; }

    /// <summary>
    /// The access key id, when the source is an access key.
    /// </summary>
    public string? AccessKeyId { get; init; }

    /// <summary>
    /// The region, when one was written.
    /// </summary>
    public string? Region { get; init; }

    /// <summary>
    /// The names of the secrets an access key has, which are kept apart from these settings;
    /// none for any other source.
    /// </summary>
    public IReadOnlyList<string> SecretNames { get => Source == AwsCredentialSource.AccessKey ? ["aws-secret-key", "aws-session-token"] : []; }

    /// <summary>
    /// Settings for the source, or the reasons none can be had, by the field each is of - so that
    /// everything wrong with one's request be shown together and not by finding each field wrong
    /// in turn.
    /// </summary>
    public static bool TryCreate(AwsCredentialSource source, string? profile, string? accessKeyId, string? region, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out AwsCredentialSettings? settings, out IReadOnlyList<AwsCredentialRefusal> refused)
    {
        // An undefined source is the caller's mistake and not something a user wrote, so it is
        // thrown rather than held as a refusal.
        if (!Enum.IsDefined(source))
            throw new ArgumentOutOfRangeException(nameof(source), source, "The source is not one a credential of AWS knows.");

        var refusals = new List<AwsCredentialRefusal>();

        // Each field is checked only for its own source. A profile given with an access-key source
        // is neither refused nor kept.
        if (source == AwsCredentialSource.Profile && string.IsNullOrWhiteSpace(profile))
            refusals.Add(new() { Field = AwsCredentialField.Profile, Reason = AwsCredentialRefusalReason.ProfileRequired });

        if (source == AwsCredentialSource.AccessKey && string.IsNullOrWhiteSpace(accessKeyId))
            refusals.Add(new() { Field = AwsCredentialField.AccessKeyId, Reason = AwsCredentialRefusalReason.AccessKeyIdRequired });

        // A region is optional for every source. A blank region is none, and a written one is
        // trimmed before it is checked, so " eu-west-1 " is checked as "eu-west-1".
        var written = string.IsNullOrWhiteSpace(region) ? null : region.Trim();

        if (written is not null && !AwsRegions.IsRegion(written))
            refusals.Add(new() { Field = AwsCredentialField.Region, Reason = AwsCredentialRefusalReason.RegionInvalid });

        // This is always set, and it is empty when the settings are made.
        refused = refusals;

        // Every check runs before this point, so all refusals are reported together. The
        // null-forgiving trims hold because a blank profile or key for its own source has already
        // been refused.
        settings = refusals.Count == 0
            ? new AwsCredentialSettings
            {
                Source = source,
                Profile = source == AwsCredentialSource.Profile ? profile!.Trim() : null,
                AccessKeyId = source == AwsCredentialSource.AccessKey ? accessKeyId!.Trim() : null,
                Region = written,
            }
            : null;

        return settings is not null;
    }

    /// <summary>
    /// Settings whose credential is had from the environment.
    /// </summary>
    public static AwsCredentialSettings FromEnvironment { get; } = new() { Source = AwsCredentialSource.Environment };
}
