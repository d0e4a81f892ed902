using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.Configuration;

namespace Jalronor.Sdk.Desktop.Preview;

/// <summary>
/// The file dialogs of a <strong>preview</strong>: an open returns the file named by a key of configuration, and a save writes into the Downloads folder of the app's data, so that opening and saving can be proved without the native dialogs.
/// </summary>
public sealed class PreviewFileDialogs : IFileDialogs
{
    /// <summary>The key of configuration holding the file an open is given; a blank value stands for none given.</summary>
    public const string OpenFileKey = "DesktopPreview:OpenFile";

    /// <summary>The folder of the Downloads, inside the folder of the data of the app.</summary>
    public const string DownloadsFolder = "downloads";

    private readonly IConfiguration _configuration;
    private readonly IAppDataFolder _folder;

    /// <summary>Initializes a new instance of the <see cref="PreviewFileDialogs"/> class.</summary>
    public PreviewFileDialogs(IConfiguration configuration, IAppDataFolder folder)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(folder);
        _configuration = configuration;
        _folder = folder;
    }

    /// <summary>Returns the file the preview was given; none when none is given.</summary>
    public Task<string?> OpenAsync(IReadOnlyList<FileKind> kinds, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(kinds);
        cancellationToken.ThrowIfCancellationRequested();
        // The value is returned as it stands, with no check that a file exists there; whitespace
        // alone counts as none given.
        var path = _configuration[OpenFileKey];
        return Task.FromResult(string.IsNullOrWhiteSpace(path) ? null : path);
    }

    /// <summary>Writes what <paramref name="write"/> returns into the Downloads of the app, under a name made free when the suggested one is taken.</summary>
    public Task<string?> SaveAsync(string suggestedName, Func<Stream, CancellationToken, Task> write, CancellationToken cancellationToken) =>
        PickedFileSaving.SaveAsync(
            (name, token) => Task.Run(() => FirstFree(Directory.CreateDirectory(Path.Combine(_folder.Path, DownloadsFolder)).FullName, name), token),
            suggestedName,
            write,
            cancellationToken);

    /// <summary><paramref name="suggestedName"/> when free; otherwise the base with <c> (n)</c> before the extension, counting up.</summary>
    private static string FirstFree(string downloads, string suggestedName)
    {
        var @base = Path.GetFileNameWithoutExtension(suggestedName);
        var extension = Path.GetExtension(suggestedName);
        for (var counter = 1; ; counter++)
        {
            // The first try uses the suggested name untouched, so counting starts at 2:
            // "report.txt" is followed by "report (2).txt", then "report (3).txt".
            var candidate = Path.Combine(downloads, counter == 1 ? suggestedName : $"{@base} ({counter}){extension}");
            // The check and the later write are separate steps, so a file created in between under
            // the same name is not seen here.
            if (!File.Exists(candidate))
            {
                return candidate;
            }
        }
    }
}
