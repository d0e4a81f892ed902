using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Logs;

// Asks where the active log file is.
//
// The file is one file for the life of the process, so the handler gives
// the same reply every time — or null where no log writer is registered.

// Answers "where is this app's log file?".
public sealed record GetDesktopLogFile : IQuery<DesktopLogFile>;

internal sealed class GetDesktopLogFileHandler : IQueryHandler<GetDesktopLogFile, DesktopLogFile>
{
    // Resolves the writer the wiring registered, if any.
    private readonly IServiceProvider _services;

    public GetDesktopLogFileHandler(IServiceProvider services) => _services = services;

    public Task<DesktopLogFile> HandleAsync(GetDesktopLogFile query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        cancellationToken.ThrowIfCancellationRequested();

        // A null reply, despite the non-nullable type, means no writer was registered; callers
        // must check.
        return Task.FromResult(_services.GetService<DesktopLogWriter>() is { } writer
            ? new DesktopLogFile { Path = writer.FullPath }
            : null!);
    }
}

/// <summary>Where the desktop's log file is.</summary>
public sealed record DesktopLogFile
{
    /// <summary>The filesystem path of the log file.</summary>
    public required string Path { get; init; }
}
