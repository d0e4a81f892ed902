namespace Jalronor.Sdk.Desktop.Updates;

using Microsoft.Extensions.Options;

/// <summary>
/// A channel the configuration alone decides. The options' channel is the whole of the answer.
/// </summary>
public sealed class ConfiguredDesktopUpdateChannel(IOptions<DesktopUpdatesOptions> options)
    : IDesktopUpdateChannelSource
{
    /// <summary>
    /// The options value is read once here, and that same object answers every read.
    /// </summary>
    private readonly DesktopUpdatesOptions _options = (options ?? throw new ArgumentNullException(nameof(options))).Value;

    /// <inheritdoc />
    public ValueTask<DesktopUpdateChannel> ReadAsync(CancellationToken cancellationToken)
    {
        // Cancellation is honoured even though the answer needs no waiting.
        cancellationToken.ThrowIfCancellationRequested();

        return ValueTask.FromResult(_options.Channel);
    }
}
