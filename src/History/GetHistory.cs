using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.History;

/// <summary>The query that lists the entries of a scope, recent first, for one history</summary>
/// <param name="Scope">The scope to list entries for</param>
/// <param name="Search">The optional narrowing by search term</param>
/// <param name="Skip">The number of entries to skip</param>
/// <param name="Take">The maximum number of entries to list</param>
public sealed record GetHistory<T>(string Scope, string? Search=null, int Skip=0, int? Take=null) : IQuery<HistoryListing<T>>;

/// <summary>Handles <see cref="GetHistory{T}"/></summary>
/// <typeparam name="T">The type of the stored values</typeparam>
internal sealed class GetHistoryHandler<T> : IQueryHandler<GetHistory<T>, HistoryListing<T>> {
	/// <summary>
	/// GetHistory carries no history name, so the history is the one injected for T.
	/// </summary>
	private ExecutionHistory<T> history;

	public GetHistoryHandler(ExecutionHistory<T> history) => this.history = history;

	public async Task<HistoryListing<T>> HandleAsync(GetHistory<T> query, CancellationToken cancellationToken) {
		ArgumentNullException.ThrowIfNull(query);
		// Skip and Take are checked before any read, so a negative value throws without touching
		// storage. The reported parameter is the query, not the property.
		ArgumentOutOfRangeException.ThrowIfNegative(query.Skip, nameof(query));
		if (query.Take is int take) {
			ArgumentOutOfRangeException.ThrowIfNegative(take, nameof(query));
		}
		// Reads the whole scope once. Search, Skip and Take are then applied by Page to that read.
		var read=await history.ReadForListingAsync(query.Scope, cancellationToken).ConfigureAwait(false);

		return history.Page(read.Entries, read.SetAside, query.Search, query.Skip, query.Take);
	}
}
