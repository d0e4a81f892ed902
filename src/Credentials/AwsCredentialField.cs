namespace Jalronor.Sdk.Desktop.Credentials;

/// <summary>A field of the AWS credential settings.</summary>
public enum AwsCredentialField
{
    /// <summary>The profile.</summary>
    Profile,

    /// <summary>The access key's identifier.</summary>
    AccessKeyId,

    /// <summary>The region.</summary>
    Region,
}
