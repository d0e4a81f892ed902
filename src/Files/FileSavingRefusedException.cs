namespace Jalronor.Sdk.Desktop.Files;

/// <summary>Raised when the system refuses to let a file be saved; <see cref="FileSavingFailure.Of"/> tells it
/// apart as <see cref="FileSavingFailureKind.Refused"/>.</summary>
public sealed class FileSavingRefusedException : Exception
{
    /// <inheritdoc/>
    public FileSavingRefusedException()
    {
    }

    /// <inheritdoc/>
    public FileSavingRefusedException(string message) : base(message)
    {
    }

    /// <inheritdoc/>
    public FileSavingRefusedException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
