using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Files;

/// <summary>
/// Asks the person to pick a file to open, through the host's dialog.
/// </summary>
internal sealed class PickFileToOpenHandler : IQueryHandler<PickFileToOpen, string?>
{
    private readonly IFileDialogs dialogs;

    /// <summary>
    /// The dialogs are held for the handler's life; each query asks afresh.
    /// </summary>
    public PickFileToOpenHandler(IFileDialogs dialogs) => this.dialogs = dialogs;

    /// <inheritdoc />
    public async Task<string?> HandleAsync(PickFileToOpen query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(query.Kinds);

        // A null result means the person cancelled the pick, and is passed on as it is.
        return await dialogs.OpenAsync(query.Kinds, cancellationToken).ConfigureAwait(false);
    }
}
