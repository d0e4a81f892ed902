namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>Tells which channel updates are taken from.</summary>
public interface IDesktopUpdateChannelSource
{
    /// <summary>The channel in force.</summary>
    ValueTask<DesktopUpdateChannel> ReadAsync(CancellationToken cancellationToken);
}
