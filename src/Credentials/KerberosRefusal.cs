namespace Jalronor.Sdk.Desktop.Credentials;

/// <summary>
/// Why a field of Kerberos's settings was refused, together with the field it refused - held,
/// rather than raised, so that a form may show it by the right field, at once, and everything
/// wrong with one's request be shown together and not by finding each field wrong in turn.
/// </summary>
public sealed record KerberosRefusal
{
    /// <summary>
    /// The field that was refused.
    /// </summary>
    public required KerberosField Field { get; init; }

    /// <summary>
    /// Why it was.
    /// </summary>
    public required KerberosRefusalReason Reason { get; init; }
}
