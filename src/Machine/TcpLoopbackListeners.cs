using System.Net;
using System.Net.Sockets;

using Jalronor.Sdk.Desktop.Network;

namespace Jalronor.Sdk.Desktop.Machine;

// Holds a port on the loopback interface.

/// <summary>
/// Asks the net for a port on the loopback interface.
/// </summary>
public sealed class TcpLoopbackListeners : ILoopbackListeners
{
    /// <inheritdoc />
    public LoopbackListening Listen(int port) => Listen(IPAddress.Loopback, port);

    /// <inheritdoc />
    /// <remarks>
    /// Refused as unavailable where the OS has no IPv6 stack; otherwise
    /// listens on <c>::1</c>.
    /// </remarks>
    public LoopbackListening ListenOnIpv6(int port)
    {
        // The range is checked here, before the IPv6 probe, so a bad port throws rather than being
        // reported as unavailable.
        ArgumentOutOfRangeException.ThrowIfNegative(port);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(port, IPEndPoint.MaxPort);

        // Without IPv6 a listener on ::1 can't start, so the refusal comes back without trying.
        if (!Socket.OSSupportsIPv6) return LoopbackListening.Refused(LoopbackRefusal.Unavailable);

        return Listen(IPAddress.IPv6Loopback, port);
    }

    private static LoopbackListening Listen(IPAddress loopback, int port)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(port);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(port, IPEndPoint.MaxPort);

        // Port 0 lets the OS pick a free port; the listener reads the port it got from its
        // endpoint.
        var tcp = new TcpListener(loopback, port);
        try
        {
            // The listener owns the socket while it listens.
            tcp.Start();
            return LoopbackListening.Listening(new TcpLoopbackListener(tcp));
        }
        catch (SocketException caught)
        {
            // A busy port and a denied one are different refusals.
            tcp.Dispose();
            // Any other socket error, such as an address the machine lacks, counts as unavailable.
            var refusal = caught.SocketErrorCode switch
            {
                SocketError.AddressAlreadyInUse => LoopbackRefusal.InUse,
                SocketError.AccessDenied => LoopbackRefusal.Denied,
                _ => LoopbackRefusal.Unavailable,
            };
            return LoopbackListening.Refused(refusal);
        }
    }
}

// One listening socket — and the one thing it is asked for after that:
// accepting the machines that connect.
internal sealed class TcpLoopbackListener : ILoopbackListener
{
    private TcpListener _tcp;

    // Set once the listener is disposed.
    private volatile bool _disposed;

    public TcpLoopbackListener(TcpListener listener)
    {
        _tcp = listener;
        // Read after Start, so with port 0 this is the port the OS handed out, not zero.
        Port = ((IPEndPoint)_tcp.LocalEndpoint).Port;
    }

    public int Port { get; }

    public async ValueTask<Stream> AcceptAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        System.Net.Sockets.Socket socket = await _tcp.AcceptSocketAsync(cancellationToken).ConfigureAwait(false);

        // The stream owns the socket, so disposing the stream closes the connection; the
        // listener's own disposal leaves it open.
        return new NetworkStream(socket, ownsSocket: true);
    }

    public ValueTask DisposeAsync()
    {
        // Stops listening and frees the port; connections already
        // accepted stay open.
        _disposed = true;
        // An accept waiting at this point ends with an exception rather than a stream.
        _tcp.Dispose();
        return ValueTask.CompletedTask;
    }
}
