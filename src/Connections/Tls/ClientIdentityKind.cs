namespace Jalronor.Sdk.Desktop.Connections.Tls;

/// <summary>How the client proves who it is to the server.</summary>
public enum ClientIdentityKind
{
    /// <summary>It does not.</summary>
    None = 0,

    /// <summary>A PEM certificate and key.</summary>
    Pem,

    /// <summary>A PKCS#12 keystore.</summary>
    Pkcs12,
}
