namespace Jalronor.Sdk.Desktop.Network;

/// <summary>Why a port of the loopback could not be listened on.</summary>
public enum LoopbackRefusal
{
    /// <summary>Another listener holds the port.</summary>
    InUse,

    /// <summary>The system does not let the port be listened on.</summary>
    Denied,

    /// <summary>The loopback cannot be listened on here.</summary>
    Unavailable,
}
