using System;
using System.Threading;
using System.Threading.Tasks;

namespace Jalronor.Sdk.Desktop.Sessions;

/// <summary>
/// The editor sessions the desktop shell keeps, one per scope.
/// </summary>
public interface IEditorSessionStore<TSession>
  where TSession : class
{
  /// <summary>What is kept for the scope, or null when nothing is.</summary>
  async ValueTask<TSession?> ReadAsync(string scope, CancellationToken cancellationToken)
  {
    ArgumentNullException.ThrowIfNull(scope);

    // Reading one scope loads everything kept and then picks from it.
    var kept = await this.ReadAsync(cancellationToken).ConfigureAwait(false);
    return kept.For(scope);
  }

  /// <summary>Keeps <paramref name="session"/> for the scope, leaving every other kept scope untouched.</summary>
  async ValueTask SaveAsync(string scope, TSession session, CancellationToken cancellationToken)
  {
    ArgumentNullException.ThrowIfNull(scope);
    ArgumentNullException.ThrowIfNull(session);

    // The save is expressed as a change passed to UpdateAsync, so implementers only supply the two
    // abstract members; either default can still be overridden.
    await this.UpdateAsync(kept => kept.Saved(scope, session), cancellationToken).ConfigureAwait(false);
  }

  /// <summary>Everything kept.</summary>
  ValueTask<EditorSessions<TSession>> ReadAsync(CancellationToken cancellationToken);

  /// <summary>
  /// Everything kept, replaced by what <paramref name="change"/> returns for it.
  /// </summary>
  ValueTask<EditorSessions<TSession>> UpdateAsync(Func<EditorSessions<TSession>, EditorSessions<TSession>> change, CancellationToken cancellationToken);
}
