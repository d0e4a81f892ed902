namespace Jalronor.Sdk.Desktop.Network;

/// <summary>Listens on a port of the loopback; disposing it frees the port, and the accepted connections stay open.</summary>
public interface ILoopbackListener : IAsyncDisposable
{
    /// <summary>The port listened on, also when the system picked it.</summary>
    int Port { get; }

    /// <summary>Waits for a connection; the caller owns the stream.</summary>
    ValueTask<Stream> AcceptAsync(CancellationToken cancellationToken);
}
