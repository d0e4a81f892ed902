using Jalronor.Sdk.Domain;

namespace Jalronor.Sdk.Desktop.Files;

/// <summary>
/// The errors of a query naming a file of the machine, each with its code and a text the user can be told.
/// <list type="bullet">
/// <item><description><see cref="Of"/> Maps a <see cref="MachineFileRefusal"/> to its error.</description></item>
/// </list>
/// </summary>
public static class MachineFileErrors
{
    /// <summary>The code a reading was refused of for no file lying at its path.</summary>
    public const string NotFoundCode = "machine-file.not-found";

    /// <summary>The code a reading was refused of the system's denial of letting it be read.</summary>
    public const string DeniedCode = "machine-file.denied";

    /// <summary>The code a reading was refused of a file that cannot be read on the host at all.</summary>
    public const string UnavailableCode = "machine-file.unavailable";

    /// <summary>The error a refusal of serving a file of the machine is reported through.</summary>
    /// <param name="refusal">The refusal.</param>
    public static Error Of(MachineFileRefusal refusal)
    {
        // Callers match on the public code constants, not on the message. Subjects holds the
        // refusal's member name. A value cast from an int outside the enum throws.
        return refusal switch
        {
            MachineFileRefusal.NotFound => new Error
            {
                Code = NotFoundCode,
                Message = "No file lies at the path.",
                Subjects = [nameof(MachineFileRefusal.NotFound)],
            },
            MachineFileRefusal.Denied => new Error
            {
                Code = DeniedCode,
                Message = "The system does not let the file be read.",
                Subjects = [nameof(MachineFileRefusal.Denied)],
            },
            MachineFileRefusal.Unavailable => new Error
            {
                Code = UnavailableCode,
                Message = "The file cannot be read on this host.",
                Subjects = [nameof(MachineFileRefusal.Unavailable)],
            },
            _ => throw new ArgumentOutOfRangeException(nameof(refusal), refusal, "Not a refusal of a file of the machine."),
        };
    }
}
