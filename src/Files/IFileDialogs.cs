namespace Jalronor.Sdk.Desktop.Files;

/// <summary>The dialogs in which the person picks a file to open or a place to save one.</summary>
public interface IFileDialogs
{
    /// <summary>Asks for a file to open among <paramref name="kinds"/>.</summary>
    /// <returns>The picked path, or null when the person cancelled.</returns>
    Task<string?> OpenAsync(IReadOnlyList<FileKind> kinds, CancellationToken cancellationToken);

    /// <summary>Offers <paramref name="suggestedName"/> and, once a place is picked, writes the file there through <paramref name="write"/>.</summary>
    /// <returns>Where the file was saved, or null when the person cancelled.</returns>
    Task<string?> SaveAsync(string suggestedName, Func<Stream, CancellationToken, Task> write, CancellationToken cancellationToken);
}
