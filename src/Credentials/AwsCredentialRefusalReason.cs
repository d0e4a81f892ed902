namespace Jalronor.Sdk.Desktop.Credentials;

/// <summary>Why AWS credential settings were refused.</summary>
public enum AwsCredentialRefusalReason
{
    /// <summary>A profile source names no profile.</summary>
    ProfileRequired,

    /// <summary>An access key source names no key.</summary>
    AccessKeyIdRequired,

    /// <summary>The region is no region code.</summary>
    RegionInvalid,
}
