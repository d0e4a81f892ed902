namespace Jalronor.Sdk.Desktop.Credentials;

/// <summary>A field of the Kerberos settings.</summary>
public enum KerberosField
{
    /// <summary>The principal.</summary>
    Principal,
}
