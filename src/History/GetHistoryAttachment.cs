using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.History;

/// <summary>The query that reads an attachment, or a chunk of it, of a history entry</summary>
/// <param name="History">The name of the history the entry belongs to</param>
/// <param name="Scope">The scope of the entry</param>
/// <param name="Id">The identifier of the entry</param>
/// <param name="Offset">The starting byte position of the chunk to read</param>
/// <param name="Length">The maximum number of bytes to read, the whole remainder when omitted</param>
public sealed record GetHistoryAttachment(string History, string Scope, Guid Id, long Offset=0, int? Length=null) : IQuery<byte[]>;

/// <summary>Handles <see cref="GetHistoryAttachment"/></summary>
internal sealed class GetHistoryAttachmentHandler : IQueryHandler<GetHistoryAttachment, byte[]> {
	/// <summary>
	/// Needed because the query names its history, unlike the typed listing and entry queries.
	/// </summary>
	private HistoryByName histories;

	public GetHistoryAttachmentHandler(HistoryByName histories) => this.histories = histories;

	public async Task<byte[]> HandleAsync(GetHistoryAttachment query, CancellationToken cancellationToken) {
		ArgumentNullException.ThrowIfNull(query);

		// Offset and Length are passed through as given, with no range check here, unlike Skip and
		// Take in GetHistory. A null Length asks for the whole remainder.
		return await histories.Of(query.History).ReadAttachmentAsync(query.Scope, query.Id, query.Offset, query.Length, cancellationToken).ConfigureAwait(false);
	}
}
