using Jalronor.Sdk.Desktop.Files;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Console;

/// <summary>
/// Asks on the console for the path of a file; an empty answer cancels. A save goes to the folder given, under the
/// suggested name, or to the file given.
/// </summary>
/// <param name="logger">Where a cancel is noted.</param>
public sealed class ConsoleFileDialogs(ILogger<ConsoleFileDialogs> logger) : IFileDialogs
{
    private readonly ILogger<ConsoleFileDialogs> _logger = logger ?? throw new ArgumentNullException(nameof(logger));

    /// <inheritdoc />
    public Task<string?> OpenAsync(IReadOnlyList<FileKind> kinds, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(kinds);
        return Task.Run(() => Ask("The file to open (empty to cancel): "), cancellationToken);
    }

    /// <inheritdoc />
    public Task<string?> SaveAsync(string suggestedName, Func<Stream, CancellationToken, Task> write, CancellationToken cancellationToken) =>
        PickedFileSaving.SaveAsync(
            (name, token) => Task.Run(() => Ask($"Where to save {name} (empty to cancel): ") is { } path
                ? Directory.Exists(path) ? Path.Combine(path, name) : path
                : null, token),
            suggestedName,
            write,
            cancellationToken);

    private string? Ask(string question)
    {
        global::System.Console.Write(question);
        var answer = global::System.Console.ReadLine()?.Trim();
        if (string.IsNullOrEmpty(answer))
        {
            _logger.LogInformation("The file dialog was cancelled.");
            return null;
        }

        return Path.GetFullPath(answer);
    }
}
