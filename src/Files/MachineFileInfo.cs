namespace Jalronor.Sdk.Desktop.Files;

/// <summary>Metadata of a file as the system read it: its length and the instant it was last written.</summary>
public sealed record MachineFileInfo
{
    /// <summary>The file's length in bytes.</summary>
    public required long Length { get; init; }

    /// <summary>The instant the file was last written.</summary>
    public required DateTimeOffset LastModified { get; init; }
}
