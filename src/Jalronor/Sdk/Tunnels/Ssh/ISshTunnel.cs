namespace Jalronor.Sdk.Tunnels.Ssh;

/// <summary>A way through SSH to a machine that is not reachable directly.</summary>
public interface ISshTunnel;
