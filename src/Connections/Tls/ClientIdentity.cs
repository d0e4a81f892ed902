using System.Collections.Generic;
using System.Linq;

namespace Jalronor.Sdk.Desktop.Connections.Tls;

/// <summary>Who is presenting the connection, when the server asks.</summary>
/// <remarks>
/// <para>
/// PEM and PKCS #12 are two forms of the same identity: a certificate and the key that
/// goes with it, either as two files or as one store. Modelling them as one type with a
/// kind, rather than an interface with one type per form, keeps every caller switching
/// on this rather than on which type it happens to hold, and leaves a form TLS adds
/// later as one more case rather than as one more type.
/// </para>
/// </remarks>
public sealed record ClientIdentity
{
   /// <summary>What this identity is made of.</summary>
   public required ClientIdentityKind Kind
   {
      get;
      init;
   }

   /// <summary>The certificate, for <see cref="ClientIdentityKind.Pem"/>.</summary>
   public string? CertificateFile
   {
      get;
      init;
   }

   /// <summary>The key, for <see cref="ClientIdentityKind.Pem"/>.</summary>
   /// <remarks>when set, we use two files instead.</remarks>
   public string? KeyFile
   {
      get;
      init;
   }

   /// <summary>The store, for <see cref="ClientIdentityKind.Pkcs12"/>.</summary>
   public string? KeystoreFile
   {
      get;
      init;
   }

   /// <summary>Whether the store or the key has a password on it.</summary>
   /// <remarks>
   /// Only a flag: the password itself lives in <see cref="Jalronor.Sdk.Desktop.Connections.ConnectionRequest{TTarget}.Secret"/>,
   /// where no settings file ever holds it.
   /// </remarks>
   public bool HasPassword
   {
      // NeedsPassword ignores this flag when Kind is None, so a stale flag on no identity never
      // asks for a password.
      get;
      init;
   }

   /// <summary>Whether a connection with this identity needs its password.</summary>
   public bool NeedsPassword
      => Kind is not ClientIdentityKind.None
         && HasPassword;

   /// <summary>Every file this identity reads, in no particular order.</summary>
   public IReadOnlyList<string> Files
   {
      get
      {
         switch (Kind)
         {
            case ClientIdentityKind.Pem:
               // A combined file given as both certificate and key is listed once; blank or null
               // paths are dropped.
               return [.. new[] { CertificateFile, KeyFile }
                  .OfType<string>()
                  .Where(file => !string.IsNullOrWhiteSpace(file))
                  .Distinct(System.StringComparer.Ordinal)];

            case ClientIdentityKind.Pkcs12:
               // A blank store path yields no file at all rather than an empty entry.
               if (!string.IsNullOrWhiteSpace(KeystoreFile))
               {
                  return [KeystoreFile];
               }
               else
               {
                  return [];
               }

            default:
               // Any other kind reads nothing, whatever file fields happen to be set.
               return [];
         }
      }
   }

   /// <summary>The identity of no client at all.</summary>
   public static ClientIdentity None
      { get; }
      = new()
      {
         Kind = ClientIdentityKind.None,
      };

   /// <summary>A client identity as a certificate file and a key file.</summary>
   public static ClientIdentity Pem
   (
      string certificateFile,
      string keyFile,
      bool keyHasPassword
   )
   {
      // Paths are kept as given here; ConnectionTls.TryCreate is what trims them and fills a blank
      // key with the certificate.
      return new ClientIdentity
      {
         Kind = ClientIdentityKind.Pem,
         CertificateFile = certificateFile,
         KeyFile = keyFile,
         HasPassword = keyHasPassword,
      };
   }

   /// <summary>A client identity as a PKCS #12 store.</summary>
   public static ClientIdentity Pkcs12(string keystoreFile, bool hasPassword)
   {
      return new ClientIdentity
      {
         Kind = ClientIdentityKind.Pkcs12,
         KeystoreFile = keystoreFile,
         HasPassword = hasPassword,
      };
   }
}
