using Jalronor.Sdk.Domain;

namespace Jalronor.Sdk.Desktop.Network;

/// <summary>
/// The error of each refusal of a loopback port, named by its code, with the refusal as its subject.
/// </summary>
public static class LoopbackErrors
{
    /// <summary>The error of <see cref="LoopbackRefusal.InUse"/>, the port already in use on the machine.</summary>
    public const string InUseCode = "loopback.in-use";

    /// <summary>The error of <see cref="LoopbackRefusal.Denied"/>, the machine says no.</summary>
    public const string DeniedCode = "loopback.denied";

    /// <summary>The error of <see cref="LoopbackRefusal.Unavailable"/>, no port can be listened on.</summary>
    public const string UnavailableCode = "loopback.unavailable";

    /// <summary>The error of a refusal, the code and the subject naming the refusal.</summary>
    /// <param name="refusal">The refusal.</param>
    /// <returns>The error.</returns>
    public static Error Of(LoopbackRefusal refusal) => refusal switch
    {
        LoopbackRefusal.InUse => new Error { Code = InUseCode, Message = "The port is in use on the machine.", Subjects = [LoopbackRefusal.InUse.ToString()] },
        LoopbackRefusal.Denied => new Error { Code = DeniedCode, Message = "The system does not let the port be listened on.", Subjects = [LoopbackRefusal.Denied.ToString()] },
        LoopbackRefusal.Unavailable => new Error { Code = UnavailableCode, Message = "No port can be listened on on this host.", Subjects = [LoopbackRefusal.Unavailable.ToString()] },
        _ => throw new ArgumentOutOfRangeException(nameof(refusal), refusal, "Not a refusal of a port of the machine."),
    };
}
