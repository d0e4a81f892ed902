using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Jalronor.Sdk.Desktop.Projects;

namespace Jalronor.Sdk.Desktop.Connections.Tls;

/// <summary>How to reach a TLS debug port.</summary>
/// <remarks>
/// <para>
/// TLS is a property of the connection, not of any kind of attach, so the knowledge of
/// it lives with the other things every connection carries rather than in either attach.
/// </para>
/// </remarks>
public sealed record ConnectionTls
   : IEquatable<ConnectionTls>
{
   /// <summary>Files of certificates trusted to issue the one the server presents.</summary>
   public IReadOnlyList<string> CaFiles
   {
      get;
      init;
   } = [];

   /// <summary>
   /// Whether those trust decisions belong to these files and nothing else may make them.
   /// </summary>
   /// <remarks>
   /// <see langword="false"/> adds these files to whatever trust the runtime already
   /// applies, and so can only widen it. Only meaningful once there is a file to be the
   /// one authority.
   /// </remarks>
   public bool OnlyCustomAuthorities
   {
      get;
      init;
   }

   /// <summary>Who the server is being shown, when it asks.</summary>
   public ClientIdentity ClientIdentity
   {
      get;
      init;
   } = ClientIdentity.None;

   /// <summary>Every file the connection reads, deduplicated, in no particular order.</summary>
   public IReadOnlyList<string> Files
   {
      get
      {
         return [.. CaFiles
            .Where(file => !string.IsNullOrWhiteSpace(file))
            .Concat(ClientIdentity.Files)
            .Distinct(System.StringComparer.Ordinal)];
      }
   }

   /// <summary>Whether the connection needs its client identity's password.</summary>
   public bool NeedsPassword
      => ClientIdentity.NeedsPassword;

   /// <summary>Whether the two describe the same connection.</summary>
   public bool Equals(ConnectionTls? other)
   {
      // Written out because a record compares its list by reference, so two sets with the same
      // files would never be equal. Files compare in order: the same files listed in a different
      // order make two unequal sets.
      return other is not null
         && CaFiles.SequenceEqual(other.CaFiles, System.StringComparer.Ordinal)
         && OnlyCustomAuthorities == other.OnlyCustomAuthorities
         && ClientIdentity == other.ClientIdentity;
   }

   /// <summary>A hash over what <see cref="Equals"/> compares.</summary>
   public override int GetHashCode()
   {
      // Must hash the same fields, with the same comparer, as Equals, or equal sets get different
      // hashes.
      HashCode hash = new();

      foreach (string file in CaFiles)
         hash.Add(file, System.StringComparer.Ordinal);

      hash.Add(OnlyCustomAuthorities);
      hash.Add(ClientIdentity);

      return hash.ToHashCode();
   }

   /// <summary>Assembles the options from what the user wrote, refusing what is wrong.</summary>
   /// <remarks>
   /// <para>
   /// This is how a set is built, rather than by writing the properties: this is the
   /// one place that knows what can be asked together.
   /// </para>
   /// </remarks>
   public static bool TryCreate
   (
      IReadOnlyList<string> caFiles,
      bool onlyCustomAuthorities,
      ClientIdentityKind identity,
      string? certificateFile,
      string? keyFile,
      string? keystoreFile,
      bool hasPassword,
      [NotNullWhen(true)] out ConnectionTls? tls,
      out IReadOnlyList<TlsRefusal> refused
   )
   {
      ArgumentNullException.ThrowIfNull(caFiles);

      // An undefined kind throws rather than becoming a refusal, so refusals only ever describe
      // what the user wrote.
      if (!Enum.IsDefined(identity))
      {
         throw new ArgumentOutOfRangeException
         (
            nameof(identity),
            identity,
            "The kind of identity is not one TLS knows."
         );
      }

      List<TlsRefusal> problems = [];

      // One or many blank entries give a single refusal for the whole list.
      if (caFiles.Any(string.IsNullOrWhiteSpace))
      {
         problems.Add(new TlsRefusal
         {
            Field = TlsField.CaFile,
            Reason = TlsRefusalReason.CaFileRequired,
         });
      }

      ClientIdentity? chosen = null;

      switch (identity)
      {
         case ClientIdentityKind.Pem:
            {
               if (string.IsNullOrWhiteSpace(certificateFile))
               {
                  problems.Add(new TlsRefusal
                  {
                     Field = TlsField.CertificateFile,
                     Reason = TlsRefusalReason.CertificateFileRequired,
                  });
               }
               else
               {
                  string certificate = certificateFile.Trim();
                  // No key file means the certificate file holds the key too; Files then lists
                  // that path once.
                  string key = string.IsNullOrWhiteSpace(keyFile)
                     ? certificate
                     : keyFile.Trim();

                  chosen = ClientIdentity.Pem(certificate, key, hasPassword);
               }

               break;
            }

         case ClientIdentityKind.Pkcs12:
            {
               if (string.IsNullOrWhiteSpace(keystoreFile))
               {
                  problems.Add(new TlsRefusal
                  {
                     Field = TlsField.KeystoreFile,
                     Reason = TlsRefusalReason.KeystoreFileRequired,
                  });
               }
               else
               {
                  chosen = ClientIdentity.Pkcs12(keystoreFile.Trim(), hasPassword);
               }

               break;
            }

         // Every other defined kind gets no identity, and the file arguments are ignored.
         default:
            {
               chosen = ClientIdentity.None;
               break;
            }
      }

      // Always assigned, and empty on success, so callers can read it either way.
      refused = problems;

      // Every problem is collected before this check, so the user sees all refusals at once.
      if (problems.Count > 0)
      {
         tls = null;
         return false;
      }

      // chosen is never null here: each branch that leaves it null also adds a problem. With no CA
      // files, OnlyCustomAuthorities is cleared, since there is no authority to be the only one.
      tls = new ConnectionTls
      {
         CaFiles =
         [
            .. caFiles.Select(file => file.Trim()),
         ],
         OnlyCustomAuthorities = caFiles.Count > 0 && onlyCustomAuthorities,
         ClientIdentity = chosen!,
      };

      return true;
   }

   /// <summary>Assembles the options from what the user wrote, refusing what is wrong.</summary>
   public static bool TryCreate
   (
      ConnectionTls written,
      [NotNullWhen(true)] out ConnectionTls? tls,
      out IReadOnlyList<TlsRefusal> refused
   )
   {
      ArgumentNullException.ThrowIfNull(written);

      ClientIdentity identity = written.ClientIdentity;

      // Runs a set already built, such as one read back from settings, through the same rules, so
      // it returns trimmed and normalised like a new one.
      return TryCreate
      (
         written.CaFiles,
         written.OnlyCustomAuthorities,
         identity.Kind,
         identity.CertificateFile,
         identity.KeyFile,
         identity.KeystoreFile,
         identity.HasPassword,
         out tls,
         out refused
      );
   }

   /// <summary>The system defaults: what a connection asked for nothing gets.</summary>
   public static ConnectionTls OfTheSystem { get; } = new();
}
