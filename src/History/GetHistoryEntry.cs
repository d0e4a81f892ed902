using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.History;

/// <summary>The query that gets a single history entry by identifier</summary>
/// <param name="Scope">The scope the entry belongs to</param>
/// <param name="Id">The identifier of the entry</param>
public sealed record GetHistoryEntry<T>(string Scope, Guid Id) : IQuery<HistoryEntry<T>>;

/// <summary>Handles <see cref="GetHistoryEntry{T}"/></summary>
/// <typeparam name="T">The type of the stored values</typeparam>
internal sealed class GetHistoryEntryHandler<T> : IQueryHandler<GetHistoryEntry<T>, HistoryEntry<T>> {
	/// <summary>
	/// The entry query names no history, so T alone decides which history is searched.
	/// </summary>
	private ExecutionHistory<T> history;

	public GetHistoryEntryHandler(ExecutionHistory<T> history) => this.history = history;

	public async Task<HistoryEntry<T>> HandleAsync(GetHistoryEntry<T> query, CancellationToken cancellationToken) {
		ArgumentNullException.ThrowIfNull(query);

		// The outcome for an unknown Id is whatever FindAsync gives. This handler adds no check of
		// its own.
		return await history.FindAsync(query.Scope, query.Id, cancellationToken).ConfigureAwait(false);
	}
}
