namespace Jalronor.Sdk.Desktop.Credentials;

/// <summary>Why Kerberos settings were refused.</summary>
public enum KerberosRefusalReason
{
    /// <summary>A keytab is given without a principal.</summary>
    PrincipalRequiredForKeytab,

    /// <summary>The principal is not written as one.</summary>
    PrincipalInvalid,
}
