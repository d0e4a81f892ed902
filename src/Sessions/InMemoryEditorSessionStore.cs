using System;
using System.Threading;
using System.Threading.Tasks;

namespace Jalronor.Sdk.Desktop.Sessions;

/*
 * An editor session store that keeps the editing state until PROCESS EXIT only — never across runs:
 * in memory, forgotten at exit.
 */
internal sealed class InMemoryEditorSessionStore<TSession>(EditorSessions<TSession> initial) : IEditorSessionStore<TSession>, IEditorSessionForgetting
    where TSession : class
{
    // One instance serves every Session command of the composition: the lock is BRIEF and is
    // never held across an await.
    private readonly System.Threading.Lock _gate = new();
    /// <summary>
    /// Replaced only as a whole, under the gate; an update never stores null.
    /// </summary>
    private EditorSessions<TSession> _kept = initial;

    /// <inheritdoc />
    public ValueTask<EditorSessions<TSession>> ReadAsync(CancellationToken cancellationToken)
    {
        // Cancellation is checked once, before the gate; after that, the read always completes.
        cancellationToken.ThrowIfCancellationRequested();

        using (_gate.EnterScope())
        {
            return ValueTask.FromResult(_kept);
        }
    }

    /// <inheritdoc />
    public ValueTask<EditorSessions<TSession>> UpdateAsync(
        Func<EditorSessions<TSession>, EditorSessions<TSession>> change, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(change);
        cancellationToken.ThrowIfCancellationRequested();

        using (_gate.EnterScope())
        {
            // The delegate runs while the gate is held, so a slow change stalls every read and
            // update of the composition.
            EditorSessions<TSession> next = change(_kept);
            // A null result is rejected before it replaces the kept sessions.
            ArgumentNullException.ThrowIfNull(next, nameof(change));
            _kept = next;
            return ValueTask.FromResult(next);
        }
    }

    /// <inheritdoc />
    public async ValueTask ForgetAsync(string scope, CancellationToken cancellationToken)
        => _ = await UpdateAsync(kept => kept.Without(scope), cancellationToken).ConfigureAwait(false);
}
