namespace Jalronor.Sdk.Desktop.Files;

/// <summary>Why a file could not be saved.</summary>
public enum FileSavingFailureKind
{
    /// <summary>The name or place was refused.</summary>
    Refused,

    /// <summary>The system does not let the file be written.</summary>
    AccessDenied,

    /// <summary>The path is too long.</summary>
    PathTooLong,

    /// <summary>Another program holds the file.</summary>
    InUse,

    /// <summary>The disk is full.</summary>
    DiskFull,

    /// <summary>Any other failure.</summary>
    Other,
}
