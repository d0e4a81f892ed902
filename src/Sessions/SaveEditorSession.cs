using System;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Sessions;

/// <summary>
/// Keeps one scope's session for later restoration. <c>Scope</c> names the editing context
/// (the tray editor's section) and <c>Session</c> is the opaque state to keep; both are required.
/// Not counted as a feature.
/// </summary>
/// <param name="Scope">The editing context to keep the session under (a tray editor's section name).</param>
/// <param name="Session">The session to keep.</param>
/// <typeparam name="TSession">The composition's own session record, e.g. the conversion's editing collections.</typeparam>
/// <remarks>
/// A record with a REFERENCE property still compares BY VALUE.
/// </remarks>
[NotCountedAsFeature]
public sealed record SaveEditorSession<TSession>(string Scope, TSession Session) : ICommand
    where TSession : class;

/// <summary>Stores one scope's session.</summary>
/// <typeparam name="TSession">The composition's own session record.</typeparam>
internal sealed class SaveEditorSessionHandler<TSession>(IEditorSessionStore<TSession> store)
    : ICommandHandler<SaveEditorSession<TSession>>
    where TSession : class
{
    /// <inheritdoc />
    public async Task HandleAsync(SaveEditorSession<TSession> command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        // A positional record accepts nulls despite its annotations, so both parts are checked
        // here; the command is named as the faulty argument.
        ArgumentNullException.ThrowIfNull(command.Scope, nameof(command));
        ArgumentNullException.ThrowIfNull(command.Session, nameof(command));

        // Nothing is kept when a check above throws; only a complete command reaches the store.
        await store
            .SaveAsync(command.Scope, command.Session, cancellationToken)
            .ConfigureAwait(false);
    }
}
