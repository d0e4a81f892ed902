/*
 * Passes the file-manager query and the reveal and open commands to the registered viewer. The
 * query returns the viewer's manager at once, and each command awaits the viewer with the
 * command's path.
 */
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Files;

/// <summary>Hands <see cref="RevealFileInSystem"/>, <see cref="OpenFileInSystem"/> and <see cref="GetFileManager"/>
/// to the file viewer.</summary>
/// <param name="viewer">The file viewer the host registered.</param>
internal sealed class FileInSystemHandler(IFileViewer viewer) : ICommandHandler<RevealFileInSystem>, ICommandHandler<OpenFileInSystem>, IQueryHandler<GetFileManager, FileManager>
{
    /// <inheritdoc/>
    public Task<FileManager> HandleAsync(GetFileManager query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        // The lookup below never awaits, so this is the only point where a cancelled token is
        // honoured.
        cancellationToken.ThrowIfCancellationRequested();

        // The manager is read synchronously and wrapped in a finished task.
        return Task.FromResult(viewer.Manager);
    }

    /// <inheritdoc/>
    public async Task HandleAsync(RevealFileInSystem command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        // ConfigureAwait(false) lets the rest of the method resume without the caller's context.
        await viewer.RevealAsync(command.Path, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc/>
    public async Task HandleAsync(OpenFileInSystem command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        await viewer.OpenAsync(command.Path, cancellationToken).ConfigureAwait(false);
    }
}
