namespace Jalronor.Sdk.Desktop.Credentials;

/// <summary>
/// How Kerberos tokens are had: the service name, the client principal and its keytab, the
/// service realm, and whether the host name is canonicalised.
/// </summary>
public sealed record KerberosSettings
{
    /// <summary>
    /// Settings for what was written, or the reasons none can be had, by the field each is of.
    /// </summary>
    /// <remarks>
    /// A keytab needs a principal; a principal holds no whitespace, and an <c>@</c> in it has a
    /// name before and a realm after it.
    /// </remarks>
    public static bool TryCreate(string? serviceName, string defaultServiceName, string? principal, string? keytab, string? serviceRealm, bool canonicalizeHostName, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out KerberosSettings? settings, out IReadOnlyList<KerberosRefusal> refused)
    {
        // The default is used whenever no service name is written, so a blank default is the
        // caller's mistake and is thrown, not refused.
        ArgumentException.ThrowIfNullOrWhiteSpace(defaultServiceName);

        var refusals = new List<KerberosRefusal>();

        var written = Written(principal);
        var writtenKeytab = Written(keytab);

        // The principal gets at most one refusal. With a keytab but no principal there is nothing
        // to validate, and a principal without a keytab is allowed.
        if (written is null && writtenKeytab is not null)
            refusals.Add(new() { Field = KerberosField.Principal, Reason = KerberosRefusalReason.PrincipalRequiredForKeytab });
        else if (written is not null && !IsPrincipal(written))
            refusals.Add(new() { Field = KerberosField.Principal, Reason = KerberosRefusalReason.PrincipalInvalid });

        refused = refusals;

        // Principal, keytab and realm are trimmed, with blank ones held as null. The service name
        // falls back to the trimmed default, and the realm is not validated.
        settings = refusals.Count == 0
            ? new KerberosSettings
            {
                ServiceName = Written(serviceName) ?? defaultServiceName.Trim(),
                Principal = written,
                Keytab = writtenKeytab,
                ServiceRealm = Written(serviceRealm),
                CanonicalizeHostName = canonicalizeHostName,
            }
            : null;

        return settings is not null;
    }

    /// <summary>
    /// Whether the principal is one: no whitespace, and either no realm or a realm after an
    /// "@" that has a name before it.
    /// </summary>
    private static bool IsPrincipal(string principal)
    {
        // Only the last "@" splits name from realm, so "a@b@R" has the name "a@b" and passes.
        // "alice" and "alice@R" pass, while "@R" and "alice@" fail.
        var at = principal.LastIndexOf(Separator);

        // The principal was trimmed already, so only inner whitespace, as in "al ice", fails here.
        // The && binds tighter than the ||.
        return !principal.Any(char.IsWhiteSpace)
            && (at < 0 || at > 0 && at < principal.Length - 1);
    }

    /// <summary>
    /// Whatever was written, trimmed - nothing, or only whitespace, being none.
    /// </summary>
    private static string? Written(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// What separates a principal's name from its realm.
    /// </summary>
    private const char Separator = '@';

    /// <summary>
    /// The service name whereby a Kerberos token is drawn up.
    /// </summary>
    public required string ServiceName { get; init; }

    /// <summary>
    /// The client principal name.
    /// </summary>
    public string? Principal { get; init; }

    /// <summary>
    /// Where the client principal's keytab is.
    /// </summary>
    public string? Keytab { get; init; }

    /// <summary>
    /// The realm of the service.
    /// </summary>
    public string? ServiceRealm { get; init; }

    /// <summary>
    /// Whether the host name is canonicalised for a Kerberos token or used as written.
    /// </summary>
    public bool CanonicalizeHostName { get; init; }
}
