namespace Jalronor.Sdk.Desktop.Connections.Tls;

/// <summary>Why TLS settings or material were refused.</summary>
public enum TlsRefusalReason
{
    /// <summary>A file of trusted authorities is blank.</summary>
    CaFileRequired,

    /// <summary>A PEM identity names no certificate file.</summary>
    CertificateFileRequired,

    /// <summary>A PKCS#12 identity names no keystore file.</summary>
    KeystoreFileRequired,

    /// <summary>A file of trusted authorities cannot be read.</summary>
    CaFileUnreadable,

    /// <summary>A file of trusted authorities holds no certificate.</summary>
    CaFileHoldsNoCertificate,
}
