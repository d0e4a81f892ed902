namespace Jalronor.Sdk.Desktop.Files;

/// <summary>
/// A file's bytes, held open.
/// </summary>
/// <remarks>
/// The file's <see cref="Length"/> and last change are noted when it is
/// opened; the stream is owned and must be disposed.
/// </remarks>
public sealed class MachineFileStream : IAsyncDisposable, IDisposable
{
    /// <summary>The file's bytes, read from their start.</summary>
    public required Stream Content { get; init; }

    /// <summary>The file's size in bytes, noted when opened.</summary>
    public required long Length { get; init; }

    /// <summary>The file's last change, noted when opened.</summary>
    public required DateTimeOffset LastModified { get; init; }

    /// <summary>Releases the stream.</summary>
    public void Dispose() => Content.Dispose();

    /// <summary>Releases the stream, awaited.</summary>
    public ValueTask DisposeAsync() => Content.DisposeAsync();
}
