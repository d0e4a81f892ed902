namespace Jalronor.Sdk.Desktop.Network;

/// <summary>Listens on ports of the loopback.</summary>
public interface ILoopbackListeners
{
    /// <summary>Listens on <paramref name="port"/> of 127.0.0.1; 0 lets the system pick.</summary>
    LoopbackListening Listen(int port);

    /// <summary>Listens on <paramref name="port"/> of ::1; 0 lets the system pick.</summary>
    LoopbackListening ListenOnIpv6(int port);
}
