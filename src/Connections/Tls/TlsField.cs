namespace Jalronor.Sdk.Desktop.Connections.Tls;

/// <summary>A field of the TLS settings.</summary>
public enum TlsField
{
    /// <summary>A file of trusted authorities.</summary>
    CaFile,

    /// <summary>The client's certificate file.</summary>
    CertificateFile,

    /// <summary>The client's keystore file.</summary>
    KeystoreFile,
}
