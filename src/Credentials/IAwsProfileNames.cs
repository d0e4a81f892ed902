namespace Jalronor.Sdk.Desktop.Credentials;

/// <summary>Lists the AWS profiles of the person.</summary>
public interface IAwsProfileNames
{
    /// <summary>The names of the profiles, each once.</summary>
    Task<IReadOnlyList<string>> ListAsync(CancellationToken cancellationToken);
}
