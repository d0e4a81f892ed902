using System;

namespace Jalronor.Sdk.Desktop.Connections.Tls;

/// <summary>One certificate read out of a file a connection would trust.</summary>
public sealed record TlsAuthority
{
   /// <summary>The file out of which this was read, in the form given.</summary>
   public required string File
   {
      get;
      init;
   }

   /// <summary>The certificate's subject distinguished name.</summary>
   public required string Subject
   {
      get;
      init;
   }

   /// <summary>The certificate's issuer distinguished name.</summary>
   public required string Issuer
   {
      get;
      init;
   }

   /// <summary>When the certificate starts being valid.</summary>
   public required DateTimeOffset NotBefore
   {
      // Both bounds are copied from the certificate; nothing here checks their order or whether
      // either has passed.
      get;
      init;
   }

   /// <summary>When the certificate stops being valid.</summary>
   public required DateTimeOffset NotAfter
   {
      get;
      init;
   }
}
