using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Files;

/// <summary>
/// Reads a file from anywhere on this machine.
/// </summary>
internal sealed class ReadMachineFileHandler
    : IQueryHandler<ReadMachineFile, MachineFileReading<byte[]>>
{
    /// <summary>
    /// Every read goes through this one instance, so a test can stand in its own files.
    /// </summary>
    private readonly IMachineFiles files;

    /// <summary>
    /// Initializes a new instance of the <see cref="ReadMachineFileHandler" /> class.
    /// </summary>
    /// <param name="files">The machine's files.</param>
    public ReadMachineFileHandler(IMachineFiles files) => this.files = files;

    /// <inheritdoc />
    public async Task<MachineFileReading<byte[]>> HandleAsync(
        ReadMachineFile query,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        // The path is handed on as given; checking it is left to the files' reader.
        return await files.ReadBytesAsync(query.Path, cancellationToken).ConfigureAwait(false);
    }
}
