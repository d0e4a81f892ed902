namespace Jalronor.Sdk.Desktop.Credentials;

/// <summary>Where the AWS credentials come from.</summary>
public enum AwsCredentialSource
{
    /// <summary>A named profile of the person's files.</summary>
    Profile,

    /// <summary>An access key, its secret kept in the store of secrets.</summary>
    AccessKey,

    /// <summary>The environment of the process.</summary>
    Environment,
}
