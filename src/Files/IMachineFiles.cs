namespace Jalronor.Sdk.Desktop.Files;

/// <summary>Reads the files of the machine; what the system refuses comes back as a refusal, never raw.</summary>
public interface IMachineFiles
{
    /// <summary>Reads the whole file as bytes.</summary>
    Task<MachineFileReading<byte[]>> ReadBytesAsync(string path, CancellationToken cancellationToken);

    /// <summary>Reads the whole file as UTF-8 text.</summary>
    Task<MachineFileReading<string>> ReadTextAsync(string path, CancellationToken cancellationToken);

    /// <summary>Opens the file for reading.</summary>
    Task<MachineFileReading<MachineFileStream>> OpenReadAsync(string path, CancellationToken cancellationToken);

    /// <summary>Reads the length and last writing time of the file.</summary>
    Task<MachineFileReading<MachineFileInfo>> InfoAsync(string path, CancellationToken cancellationToken);
}
