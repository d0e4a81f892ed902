namespace Jalronor.Sdk.Desktop.Network;

/// <summary>
/// The port to ask for the bridge of the agent of dev flow: the given one, as far as it is not the default of the package and is free on the machine.
/// </summary>
public static class DevFlowAgentPort
{
    /// <summary>The default port of the package.</summary>
    private const int DefaultOfThePackage = 9223;

    /// <summary>The port to ask for the bridge: the built port when it is given, is not the default of the package, and is free; otherwise null.</summary>
    /// <param name="builtPort">The port the build gave the application, or null when it gave none.</param>
    /// <param name="isFree">Whether a port is free on the machine.</param>
    public static int? ToAskFor(int? builtPort, Func<int, bool> isFree)
    {
        // isFree is asked only for a port that passes the other checks, never for the default or a
        // non-positive one.
        ArgumentNullException.ThrowIfNull(isFree);
        // Zero, negatives and the package default all give null, as does a missing port; 9300
        // gives 9300 only when free.
        if (builtPort is int given && given > 0 && given != DefaultOfThePackage)
        {
            return isFree(given) ? given : null;
        }

        return null;
    }
}
