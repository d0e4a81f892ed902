namespace Jalronor.Sdk.Desktop.Credentials;

/// <summary>
/// An <see cref="IAwsProfileNames"/> which finds none - what a form offers when the
/// user's AWS configuration is not to be had, the <see cref="AwsProfileNames"/> aside.
/// </summary>
public sealed class NoAwsProfileNames : IAwsProfileNames
{
    /// <summary>
    /// This completes at once without touching any file, and the token is not observed.
    /// </summary>
    public Task<IReadOnlyList<string>> ListAsync(CancellationToken cancellationToken)
        => Task.FromResult<IReadOnlyList<string>>(Array.Empty<string>());
}
