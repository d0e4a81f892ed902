using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Tunnels.Ssh;
using System.Collections.Generic;

namespace Jalronor.Sdk.Desktop.Connections;

/// <summary>Everything needed to attach a debugger to a running process.</summary>
/// <typeparam name="TTarget">How the backend identifies the process.</typeparam>
public sealed record ConnectionRequest<TTarget>
   where TTarget : IConnectionTarget
{
   /// <summary>The persisted project this connection came from, or none for an ad-hoc connection.</summary>
   public SavedProjectId? Id
   {
      get;
      init;
   }

   /// <summary>The process to attach to.</summary>
   public required TTarget Target
   {
      get;
      init;
   }

   /// <summary>The secrets the attach fields refer to, by their field names.</summary>
   public required IReadOnlyDictionary<string, string> Secrets
   {
      // The record's generated ToString would print every value here; the override below lists
      // only the keys, so any new member holding a secret must also be left out of that text.
      get;
      init;
   }

   /// <summary>
   /// How to get to a device the debug port is not reachable from, or none to connect directly.
   /// </summary>
   /// <remarks>
   /// The tunnel belongs to the attach, not the backend: it sits on the path, so it wraps
   /// the finished attach rather than rebuilding it.
   /// </remarks>
   public ISshTunnel? Tunnel
   {
      // Only whether a tunnel is set reaches the logged text, never the tunnel itself.
      get;
      init;
   }

   /// <summary>A secret by its field name, or none if it was not asked for.</summary>
   public string? Secret(string name)
      => Secrets.GetValueOrDefault(name);

   /// <summary>Names the secrets without their values, so the request can be logged.</summary>
   public override string ToString()
      => $"{nameof(ConnectionRequest<TTarget>)} {{ {nameof(Id)} = {Id}, {nameof(Target)} = {Target}, {nameof(Secrets)} = [{string.Join(", ", Secrets.Keys)}], Tunnelled = {Tunnel is not null} }}";
}
