/*
 * A query naming a scope, answered by a handler that checks the query and its scope, then asks the
 * session store for that scope and returns the store's answer, which is null when nothing is kept.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Sessions;

/// <summary>
/// What is kept for a scope.
/// </summary>
public sealed record GetEditorSession<TSession>(string Scope) : IQuery<TSession>
  where TSession : class;

internal sealed class GetEditorSessionHandler<TSession> : IQueryHandler<GetEditorSession<TSession>, TSession>
  where TSession : class
{
  IEditorSessionStore<TSession> store;

  public GetEditorSessionHandler(IEditorSessionStore<TSession> store) => this.store = store;

  public async Task<TSession?> HandleAsync(GetEditorSession<TSession> query, CancellationToken cancellationToken)
  {
    ArgumentNullException.ThrowIfNull(query);
    ArgumentNullException.ThrowIfNull(query.Scope, nameof(query));

    // This is the store's scope overload, which by default reads everything kept and looks the
    // scope up; awaiting its ValueTask here turns it into the Task the handler returns.
    return await this.store.ReadAsync(query.Scope, cancellationToken).ConfigureAwait(false);
  }
}
