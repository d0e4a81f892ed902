using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Jalronor.Sdk.Desktop.Files;

namespace Jalronor.Sdk.Desktop.Connections.Tls;

/// <summary>Reads the TLS material a connection uses out of the files of the machine.</summary>
/// <param name="files">The files of the machine.</param>
public sealed class TlsMaterial(IMachineFiles files)
{
    private readonly IMachineFiles _files = files ?? throw new ArgumentNullException(nameof(files));

    /// <summary>
    /// Reads the certificate authorities of each file, one certificate or a run of PEM blocks, in the order
    /// given; the first file that cannot be read or holds no certificate refuses the whole.
    /// </summary>
    public async Task<TlsMaterialReading<IReadOnlyList<TlsAuthority>>> LoadAuthoritiesAsync(IReadOnlyList<string> files, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(files);

        List<TlsAuthority> authorities = [];
        foreach (string file in files)
        {
            MachineFileReading<byte[]> reading = await _files.ReadBytesAsync(file, cancellationToken).ConfigureAwait(false);
            if (reading.Content is null)
            {
                return Refused(TlsRefusalReason.CaFileUnreadable, file);
            }

            X509Certificate2Collection certificates = Certificates(reading.Content);
            if (certificates.Count == 0)
            {
                return Refused(TlsRefusalReason.CaFileHoldsNoCertificate, file);
            }

            authorities.AddRange(certificates.Select(certificate => new TlsAuthority
            {
                File = file,
                Subject = certificate.Subject,
                Issuer = certificate.Issuer,
                NotBefore = new DateTimeOffset(certificate.NotBefore.ToUniversalTime(), TimeSpan.Zero),
                NotAfter = new DateTimeOffset(certificate.NotAfter.ToUniversalTime(), TimeSpan.Zero),
            }));
        }

        return TlsMaterialReading<IReadOnlyList<TlsAuthority>>.Read(authorities);
    }

    private static TlsMaterialReading<IReadOnlyList<TlsAuthority>> Refused(TlsRefusalReason reason, string file) =>
        TlsMaterialReading<IReadOnlyList<TlsAuthority>>.Refused(new TlsRefusal { Field = TlsField.CaFile, Reason = reason }, file);

    private static X509Certificate2Collection Certificates(byte[] content)
    {
        X509Certificate2Collection certificates = [];
        try
        {
            string text = Encoding.UTF8.GetString(content);
            if (text.Contains("-----BEGIN", StringComparison.Ordinal))
            {
                certificates.ImportFromPem(text);
            }
            else
            {
                certificates.Add(X509CertificateLoader.LoadCertificate(content));
            }
        }
        catch (CryptographicException)
        {
            certificates.Clear();
        }

        return certificates;
    }
}
