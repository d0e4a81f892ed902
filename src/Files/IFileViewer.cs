namespace Jalronor.Sdk.Desktop.Files;

/// <summary>Shows and opens files with the programs of the system.</summary>
public interface IFileViewer
{
    /// <summary>The file browser of the system.</summary>
    FileManager Manager { get; }

    /// <summary>Shows a file in the system's own file browser, selected, without opening it.</summary>
    Task RevealAsync(string path, CancellationToken cancellationToken);

    /// <summary>Opens a file with the program the system assigns to it.</summary>
    Task OpenAsync(string path, CancellationToken cancellationToken);
}
