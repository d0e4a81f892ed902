using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>Reads what a tool window should open as, for one of its scopes.</summary>
public sealed record GetWindowArrangement(string Scope) : IQuery<WindowArrangement>;

/// <summary>Handles <see cref="GetWindowArrangement"/> by resolving the scope's arrangement.</summary>
internal sealed class GetWindowArrangementHandler(IWindowArrangementStore store)
    : IQueryHandler<GetWindowArrangement, WindowArrangement>
{
    /// <summary>Handles <see cref="GetWindowArrangement"/> by resolving the scope's arrangement.</summary>
    public async Task<WindowArrangement> HandleAsync(GetWindowArrangement query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        // A null scope is reported against the query, the argument the caller actually passed.
        ArgumentNullException.ThrowIfNull(query.Scope, nameof(query));
        // What a scope with nothing saved resolves to is decided by WindowArrangements.For, not
        // here.
        return await store.ReadAsync(query.Scope, cancellationToken).ConfigureAwait(false);
    }
}
