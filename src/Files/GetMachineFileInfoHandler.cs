using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Files;

/// <summary>Hands <see cref="GetMachineFileInfo"/> to the machine's files.</summary>
/// <param name="files">The machine's files the host registered.</param>
internal sealed class GetMachineFileInfoHandler(IMachineFiles files) : IQueryHandler<GetMachineFileInfo, MachineFileReading<MachineFileInfo>>
{
    /// <inheritdoc/>
    public async Task<MachineFileReading<MachineFileInfo>> HandleAsync(GetMachineFileInfo query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        // The path goes through unchecked, and the machine's files' reading is returned as it is.
        return await files.InfoAsync(query.Path, cancellationToken).ConfigureAwait(false);
    }
}
