namespace Jalronor.Sdk.Desktop.Files;

/// <summary>A failure of writing a file, by the way it is told apart.</summary>
public sealed record FileSavingFailure
{
    /// <summary>The way the writing failed.</summary>
    public required FileSavingFailureKind Kind { get; init; }

    /// <summary>The message of the exception the failure wraps.</summary>
    public required string Detail { get; init; }

    /// <summary>A failure of writing, by the way the exception tells it apart.</summary>
    /// <param name="exception">The failure of the writing; must not be <see langword="null"/>.</param>
    /// <exception cref="ArgumentNullException"><paramref name="exception"/> is <see langword="null"/>.</exception>
    public static FileSavingFailure Of(Exception exception)
    {
        ArgumentNullException.ThrowIfNull(exception);

        // PathTooLongException derives from IOException, so its arm must come before the
        // IOException arm or it would be read as Other.
        var kind = exception switch
        {
            FileSavingRefusedException => FileSavingFailureKind.Refused,
            UnauthorizedAccessException => FileSavingFailureKind.AccessDenied,
            PathTooLongException => FileSavingFailureKind.PathTooLong,
            IOException io => io.HResult switch
            {
                SharingViolation or LockViolation or WouldBlock => FileSavingFailureKind.InUse,
                DiskFull or NoSpace or QuotaExceeded or HandleDiskFull => FileSavingFailureKind.DiskFull,
                ReadOnlyFileSystem => FileSavingFailureKind.AccessDenied,
                _ => FileSavingFailureKind.Other,
            },
            _ => FileSavingFailureKind.Other,
        };

        // Detail holds only the outer exception's message; inner exceptions are not read.
        return new FileSavingFailure { Kind = kind, Detail = exception.Message };
    }

    // The host codes an I/O failure speaks, by the failure they are (winerror.h, errno.h).
    private const int SharingViolation = unchecked((int)0x80070020);

    private const int LockViolation = unchecked((int)0x80070021);

    private const int HandleDiskFull = unchecked((int)0x80070027);

    private const int DiskFull = unchecked((int)0x80070070);

    private const int NoSpace = 28;

    private const int WouldBlock = 35;

    private const int ReadOnlyFileSystem = 30;

    private const int QuotaExceeded = 69;
}
