using System;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Projects.Exchange;

/// <summary>
/// Reads a projects file and refuses nothing yet — only tells the caller
/// what it contains.  What is taken is decided when the user has seen
/// the review (<see cref="ImportSavedProjects{TDetails}"/>).
/// </summary>
public sealed record ReadConnectionsToImport<TDetails>(string? Path)
    : IQuery<ConnectionsToImport>
    where TDetails : ISavedProjectDetails;

/// <summary>
/// This is the preview side: it reads and reviews but saves nothing. ImportSavedProjectsHandler
/// reads the same path again when the chosen candidates come back.
/// </summary>
internal sealed class ReadConnectionsToImportHandler<TDetails>
    : IQueryHandler<ReadConnectionsToImport<TDetails>, ConnectionsToImport>
    where TDetails : ISavedProjectDetails
{
    private readonly SavedProjectImports<TDetails> _imports;

    public ReadConnectionsToImportHandler(SavedProjectImports<TDetails> imports)
    {
        ArgumentNullException.ThrowIfNull(imports);
        _imports = imports;
    }

    public async Task<ConnectionsToImport> HandleAsync(
        ReadConnectionsToImport<TDetails> query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        // A null path is passed on as an empty string, as the import command does.
        ConnectionsImport<TDetails> read = await _imports.ReadFileAsync(
            query.Path ?? "", cancellationToken).ConfigureAwait(false);
        return await _imports.ReviewAsync(read, cancellationToken).ConfigureAwait(false);
    }
}
