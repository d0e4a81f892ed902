/*
 * Defines a query asking which certificate authorities a list of files holds, and an internal
 * handler that answers it by passing that list to the TlsMaterial given at construction, returning
 * its reading unchanged.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Connections.Tls;

/// <summary>Reads the certificate authorities a TLS connection would trust.</summary>
/// <param name="Files">The files, each holding one certificate or a run of PEM blocks.</param>
public sealed record ReadTrustedCertificateAuthorities(IReadOnlyList<string> Files)
   : IQuery<TlsMaterialReading<IReadOnlyList<TlsAuthority>>>;

internal sealed class ReadTrustedCertificateAuthoritiesHandler
   : IQueryHandler
      <
         ReadTrustedCertificateAuthorities,
         TlsMaterialReading<IReadOnlyList<TlsAuthority>>
      >
{
   TlsMaterial material;

   public ReadTrustedCertificateAuthoritiesHandler(TlsMaterial material)
   {
      this.material = material;
   }

   public async Task<TlsMaterialReading<IReadOnlyList<TlsAuthority>>>
      HandleAsync
      (
         ReadTrustedCertificateAuthorities query,
         CancellationToken cancellationToken
      )
   {
      // A null query or null file list throws ArgumentNullException here, before the loader is
      // called.
      System.ArgumentNullException.ThrowIfNull(query);
      System.ArgumentNullException.ThrowIfNull(query.Files);

      // ConfigureAwait(false) lets the rest run on any thread rather than the caller's context.
      return await material
         .LoadAuthoritiesAsync(query.Files, cancellationToken)
         .ConfigureAwait(false);
   }
}
