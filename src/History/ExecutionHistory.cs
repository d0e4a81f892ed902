using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;

namespace Jalronor.Sdk.Desktop.History;

/// <summary>
/// A bounded, attachment-aware memory of what a surface has been used for — the shell backend behind an execution-history launcher.
/// One instance is one surface's memory, with its own <see cref="Name"/>. The scope a host passes to each operation says which bucket
/// inside the memory an operation reads and writes.
/// <para>
/// <b>The vocabulary is the item's, not the execution's.</b> An entry records an item the host asked for — a command line, an HTTP
/// request — and the executions of it: how many times it ran, when it last did, and whether it left output worth keeping.
/// </para>
/// <para>
/// <b>Recording — <see cref="RecordAsync"/>.</b> A host records an item together with an optional attachment. Recording an item that
/// already has an entry gives the entry another execution — its count grows, the entry moves to the front, and the attachment from the
/// execution it <b>replaces</b> is deleted.
/// </para>
/// <para>
/// <b>Reading — <see cref="FindAsync"/>, <see cref="ListAsync"/>, <see cref="ReadAttachmentAsync(string, System.Guid, CancellationToken)"/>.</b>
/// <see cref="ListAsync"/> is a scope's entries as one <i>recently used</i> list, optionally narrowed to those whose
/// <see cref="HistoryOptions{T}.SearchText"/> contains a term. Neither listing nor lookup returns an attachment's bytes; each entry
/// carries whether its attachment exists, and <see cref="ReadAttachmentAsync(string, System.Guid, CancellationToken)"/> fetches it.
/// </para>
/// <para>
/// <b>Removal</b> — <see cref="ForgetAsync"/> one item, <see cref="ClearAsync"/> all of a scope, <see cref="ForgetScopeAsync"/> a
/// scope outright — may block on the store, so a host runs it off its UI thread.
/// </para>
/// <para>
/// Every operation on a scope is serialized against every other operation on the same scope.
/// </para>
/// </summary>
public sealed class ExecutionHistory<T> : IHistoryScopes
{
	private readonly HistoryOptions<T> _options;
	private readonly IHistoryStore<T> _store;
	private readonly TimeProvider _clock;
	/// <summary>
	/// There is one semaphore per canonical scope. Operations on different scopes run concurrently,
	/// and operations on the same scope run one at a time.
	/// </summary>
	private readonly ConcurrentDictionary<string, SemaphoreSlim> _turns = new(StringComparer.OrdinalIgnoreCase);
	/// <summary>
	/// This maps a scope to the place a damaged file was moved. It persists until the scope is
	/// cleared, forgotten or dismissed, even across reads that succeed.
	/// </summary>
	private readonly ConcurrentDictionary<string, string> _setAside = new(StringComparer.OrdinalIgnoreCase);

	internal ExecutionHistory(string name, HistoryOptions<T> options, IHistoryStore<T> store, TimeProvider clock)
	{
		Name = name;
		_options = options;
		_store = store;
		_clock = clock;
	}

	/// <summary>The name this history was created with.</summary>
	public string Name { get; }

	/// <summary>
	/// Records one execution of <paramref name="item"/> in <paramref name="scope"/>, with the attachment from what came of it: an
	/// item already in the scope gets another execution and the replaced execution's attachment is deleted with it, a new one enters
	/// with one. Returns the entry as now recorded, at the head. Throws on an unusable <paramref name="scope"/> (<c>ArgumentException</c>), a
	/// null <paramref name="item"/> (<c>ArgumentNullException</c>), or an unreadable or
	/// unwritable scope (<c>IOException</c>, <c>UnauthorizedAccessException</c>).
	/// </summary>
	public async ValueTask<HistoryEntry<T>> RecordAsync(string scope, T item, ReadOnlyMemory<byte>? attachment, CancellationToken cancellationToken)
	{
		// The scope is canonicalized before any locking happens, so spellings that differ only in
		// case share one turn and one set-aside notice. Both dictionaries compare names ignoring
		// case.
		scope = HistoryScopeName.Canonical(scope, nameof(scope));
		ArgumentNullException.ThrowIfNull(item);

		return await InTurnAsync(scope, async () =>
		{
			var entries = await ReadAsync(scope, cancellationToken).ConfigureAwait(false);
			// With no Key configured, or a null key for this item, every recording starts a new
			// entry. Keys are compared with ==, so string keys match case-sensitively.
			var key = _options.Key?.Invoke(item);
			// Only the first stored entry with an equal key is reused. It supplies the Id and the
			// run count, so Runs goes from 3 to 4 on a repeat.
			var existing = key is null ? null : entries.FirstOrDefault(entry => _options.Key!(entry.Item) == key);
			var recorded = new HistoryEntry<T>
			{
				Id = existing?.Id ?? Guid.NewGuid(),
				LastRun = _clock.GetUtcNow(),
				Runs = (existing?.Runs ?? 0) + 1,
				Item = item,
				HasAttachment = attachment is not null,
				Attachment = attachment is null ? null : Guid.NewGuid(),
			};

			// The attachment first: an entry recorded before its attachment lands would claim output with nothing behind it
			// when the write dies in between, while an attachment written before its entry is at worst an orphan nothing references.
			if (attachment is { } value)
			{
				await _store.WriteAttachmentAsync(scope, recorded.Attachment!.Value, value, cancellationToken).ConfigureAwait(false);
			}

			// Entries are reordered by LastRun, not by their stored position, so the head is the
			// most recent run. The recorded entry is filtered out by Id because it goes back in at
			// the head.
			var kept = MostRecentFirst(entries.Where(entry => entry.Id != recorded.Id)).ToList();
			// Whatever falls past MaxPerScope - 1 leaves the list once the new head takes its
			// slot. With MaxPerScope 10 and 12 other entries, 9 are kept and 3 are aged out, and
			// their attachments are deleted after the write succeeds.
			var aged = kept.Skip(_options.MaxPerScope - 1).ToList();

			try
			{
				// The new list is the recorded entry followed by the kept entries, so it never
				// holds more than MaxPerScope entries.
				await _store.WriteAsync(scope, [recorded, .. kept.Take(_options.MaxPerScope - 1)], cancellationToken).ConfigureAwait(false);
			}
			catch (Exception failure)
			{
				// If the list write fails, the attachment written a moment earlier would be
				// referenced by nothing, so it is removed. The original failure is then rethrown
				// with its stack trace intact.
				if (recorded.Attachment is { } written)
					await DeleteWrittenAttachmentAsync(scope, written).ConfigureAwait(false);
				ExceptionDispatchInfo.Capture(failure).Throw();
			}

			// Aged entries lose their attachments only after the list that no longer names them is
			// durable. A failure at this point leaves orphaned files, never an entry that points
			// at a missing attachment.
			foreach (var oldest in aged)
				await DeleteAttachmentOfAsync(scope, oldest).ConfigureAwait(false);

			// The attachment of the execution this replaced — deleted only now the newer pair is recorded.
			if (existing is not null)
				await DeleteAttachmentOfAsync(scope, existing).ConfigureAwait(false);

			return recorded;
		}, cancellationToken).ConfigureAwait(false);
	}

	/// <summary>
	/// <paramref name="scope"/>'s entries most recently used first — <paramref name="search"/>,
	/// when non-empty, keeps only those whose <c>SearchText</c> contains it — attachments omitted.
	/// Throws on an unusable <paramref name="scope"/> (<c>ArgumentException</c>) or an unreadable one (<c>IOException</c>,
	/// <c>UnauthorizedAccessException</c>).
	/// </summary>
	public async ValueTask<HistoryListing<T>> ListAsync(string scope, string? search, CancellationToken cancellationToken)
	{
		(var read, var setAside) = await ReadForListingAsync(scope, cancellationToken).ConfigureAwait(false);

		return Page(read, setAside, search, skip: 0, take: null);
	}

	/// <summary>
	/// <paramref name="scope"/>'s entry <paramref name="id"/> — its item and the record, the attachment's bytes omitted, null otherwise.
	/// Throws on an unusable <paramref name="scope"/> (<c>ArgumentException</c>) or an unreadable one (<c>IOException</c>,
	/// <c>UnauthorizedAccessException</c>).
	/// </summary>
	public async ValueTask<HistoryEntry<T>?> FindAsync(string scope, Guid id, CancellationToken cancellationToken)
	{
		scope = HistoryScopeName.Canonical(scope, nameof(scope));

		// Lookup takes the turn so it never observes a list that another operation is partway
		// through writing.
		return await InTurnAsync(scope, async () => (await ReadAsync(scope, cancellationToken).ConfigureAwait(false)).FirstOrDefault(entry => entry.Id == id), cancellationToken)
			.ConfigureAwait(false);
	}

	/// <summary>
	/// <paramref name="scope"/>'s entries most recently used first and where a damaged read was set aside (null when it was
	/// not) — the one read a host's listing paginates over, without re-reading per page.
	/// </summary>
	internal async ValueTask<(IReadOnlyList<HistoryEntry<T>> Entries, string? SetAside)> ReadForListingAsync(
		string scope,
		CancellationToken cancellationToken
	)
	{
		scope = HistoryScopeName.Canonical(scope, nameof(scope));

		return await InTurnAsync(scope, async () =>
		{
			var read = await ReadAsync(scope, cancellationToken).ConfigureAwait(false);
			var list = new List<HistoryEntry<T>>(); list.AddRange(MostRecentFirst(read));

			// The set-aside notice is read inside the turn, so it matches the entries returned
			// alongside it.
			return ((IReadOnlyList<HistoryEntry<T>>) list.AsReadOnly(), _setAside.GetValueOrDefault(scope));
		}, cancellationToken).ConfigureAwait(false);
	}

	/// <summary>
	/// <c>ListAsync</c> and its composable form over an entries list already read (<c>ReadForListingAsync</c>), so a host that
	/// paginates reads once and pages over the list.
	/// </summary>
	internal HistoryListing<T> Page(IReadOnlyList<HistoryEntry<T>> entries, string? setAside, string? search, int skip, int? take)
	{
		IReadOnlyList<HistoryEntry<T>> matching;

		if (!string.IsNullOrWhiteSpace(search))
		{
			// Matching is a case-insensitive substring test. A search that is null, empty or only
			// whitespace matches everything.
			var narrowed = new List<HistoryEntry<T>>(); narrowed.AddRange(entries.Where(entry => _options.SearchText(entry.Item).Contains(search!, StringComparison.OrdinalIgnoreCase)));
			matching = narrowed.AsReadOnly();
		}
		else
		{
			matching = entries;
		}

		// Take defaults to int.MaxValue when it is null, which means all remaining entries.
		// Skipping past the end gives an empty page.
		var list = new List<HistoryEntry<T>>(); list.AddRange(matching.Skip(skip).Take(take ?? int.MaxValue));
		var page = list.AsReadOnly();

		return new()
		{
			Entries = page,
			Days = HistoryListingDay<T>.Of(page, _clock),
			SetAside = setAside,
			Found = matching.Count,
		};
	}

	/// <summary>
	/// <paramref name="scope"/>'s entry <paramref name="id"/> dropped — absent, a silent no-op; the affordance a host offers beside a
	/// remembered item.
	/// </summary>
	public async ValueTask ForgetAsync(string scope, Guid id, CancellationToken cancellationToken)
	{
		scope = HistoryScopeName.Canonical(scope, nameof(scope));

		await InTurnAsync(scope, async () =>
		{
			var entries = await ReadAsync(scope, cancellationToken).ConfigureAwait(false);
			var forgotten = entries.FirstOrDefault(entry => entry.Id == id);

			// An unknown Id writes nothing and deletes nothing.
			if (forgotten is null)
				return;

			// The list is written before the attachment is deleted, so a failure between the two
			// leaves an orphaned file rather than an entry with a missing attachment.
			await _store.WriteAsync(scope, [.. entries.Where(entry => entry.Id != id)], cancellationToken).ConfigureAwait(false);
			await DeleteAttachmentOfAsync(scope, forgotten).ConfigureAwait(false);
		}, cancellationToken).ConfigureAwait(false);
	}

	/// <summary>
	/// Every entry in <paramref name="scope"/> and every attachment of theirs gone — the scope file empty and no attachment left under it;
	/// the scope's set-aside notice is dropped with them.
	/// </summary>
	public async ValueTask ClearAsync(string scope, CancellationToken cancellationToken)
	{
		scope = HistoryScopeName.Canonical(scope, nameof(scope));

		await InTurnAsync(scope, async () =>
		{
			// An empty scope is not rewritten. Attachments are still deleted, since orphaned ones
			// can exist without any entries.
			if ((await ReadAsync(scope, cancellationToken).ConfigureAwait(false)).Count > 0)
				await _store.WriteAsync(scope, [], cancellationToken).ConfigureAwait(false);

			await _store.DeleteAttachmentsAsync(scope, cancellationToken).ConfigureAwait(false);
			// The notice is dropped only after both store calls succeed. A thrown store failure
			// leaves it in place.
			_setAside.TryRemove(scope, out _);
		}, cancellationToken).ConfigureAwait(false);
	}

	/// <summary>
	/// The one scope and every attachment of its gone — <c>IHistoryScopes.ForgetScopeAsync</c>, separate from
	/// <see cref="ClearAsync"/> leaving that scope empty.
	/// </summary>
	public async ValueTask ForgetScopeAsync(string scope, CancellationToken cancellationToken)
	{
		scope = HistoryScopeName.Canonical(scope, nameof(scope));

		await InTurnAsync(scope, async () =>
		{
			// Cancellation observed before removing anything is a clean abort.
			cancellationToken.ThrowIfCancellationRequested();
			// Removing the scope from the store and the notice is separate from clearing it. The
			// scope's semaphore stays in _turns.
			await _store.DeleteAsync(scope, cancellationToken).ConfigureAwait(false);
			_setAside.TryRemove(scope, out _);
		}, cancellationToken).ConfigureAwait(false);
	}

	/// <summary>
	/// The whole attachment of entry <paramref name="id"/> in <paramref name="scope"/>, or null when there is no such entry or it has
	/// no attachment; see <see cref="ReadAttachmentAsync(string, System.Guid, long, int?, CancellationToken)"/> to read part of
	/// a large attachment instead of the whole thing.
	/// </summary>
	public ValueTask<byte[]> ReadAttachmentAsync(string scope, Guid id, CancellationToken cancellationToken) => ReadAttachmentAsync(scope, id, 0, null, cancellationToken);
	/// <summary>
	/// <paramref name="length"/> bytes (all when null) of the attachment of entry <paramref name="id"/> in <paramref name="scope"/> from
	/// <paramref name="offset"/>, or null when there is no such entry or it has no attachment. Throws
	/// <c>ArgumentOutOfRangeException</c> for a negative <paramref name="offset"/> or <paramref name="length"/>.
	/// </summary>
	public async ValueTask<byte[]> ReadAttachmentAsync(string scope, Guid id, long offset, int? length, CancellationToken cancellationToken)
	{
		scope = HistoryScopeName.Canonical(scope, nameof(scope));
		ArgumentOutOfRangeException.ThrowIfNegative(offset);
		// Range checks run before the turn is taken, so bad arguments never wait on the lock.
		if (length is { } taken) ArgumentOutOfRangeException.ThrowIfNegative(taken);

		return await InTurnAsync(scope, async () =>
		{
			var entry = (await ReadAsync(scope, cancellationToken).ConfigureAwait(false)).FirstOrDefault(entry => entry.Id == id);

			// An entry with no attachment, or an unknown Id, gives null without touching the
			// store.
			return entry?.Attachment is { } attachment
				? await _store.ReadAttachmentAsync(scope, attachment, offset, length, cancellationToken).ConfigureAwait(false)
				: null;
		}, cancellationToken).ConfigureAwait(false);
	}

	/// <summary>
	/// Drop <paramref name="scope"/>'s damaged-read notice — a host's choice that it has seen the file set aside, nothing more.
	/// </summary>
	public void DismissSetAside(string scope) => _setAside.TryRemove(HistoryScopeName.Canonical(scope, nameof(scope)), out _);

	/// <summary>
	/// Reads <paramref name="scope"/>'s entries off its store, remembering where a damaged read had the file set aside.
	/// </summary>
	private async ValueTask<IReadOnlyList<HistoryEntry<T>>> ReadAsync(string scope, CancellationToken cancellationToken)
	{
		var reading = await _store.ReadAsync(scope, cancellationToken).ConfigureAwait(false);

		// Only a read that set a file aside updates the notice. A later read that succeeds does
		// not clear it.
		if (reading.MovedAside is { } movedAside)
			_setAside[scope] = movedAside;

		return reading.Entries;
	}

	private async ValueTask DeleteAttachmentOfAsync(string scope, HistoryEntry<T> entry)
	{
		if (entry.Attachment is { } attachment)
			await _store.DeleteAttachmentAsync(scope, attachment, CancellationToken.None).ConfigureAwait(false);
	}

	// Undoing this execution's own attachment after writing the list fails; a failed deletion is ignored.
	private async ValueTask DeleteWrittenAttachmentAsync(string scope, Guid attachment)
	{
		try
		{
			// This cleanup runs on the failure path. Only I/O and access failures are swallowed,
			// so that the original write failure is the one rethrown.
			await _store.DeleteAttachmentAsync(scope, attachment, CancellationToken.None).ConfigureAwait(false);
		}
		catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
		{
			// nothing better is possible than leaving this attachment behind
		}
	}

	// Every reading's one order: most recently used first.
	private static IEnumerable<HistoryEntry<T>> MostRecentFirst(IEnumerable<HistoryEntry<T>> entries) => entries.OrderByDescending(entry => entry.LastRun);

	// The scope's per-scope turn, held across the change's whole read-modify-write.
	private async ValueTask<TResult> InTurnAsync<TResult>(string scope, Func<ValueTask<TResult>> change, CancellationToken cancellationToken)
	{
		var turn = _turns.GetOrAdd(scope, _ => new SemaphoreSlim(1, 1));
		// Cancellation is honored only while waiting for the turn. Once the change starts, it
		// receives its token directly.
		await turn.WaitAsync(cancellationToken).ConfigureAwait(false);

		try
		{
			return await change().ConfigureAwait(false);
		}
		finally
		{
			// Release happens in finally, so a throwing change never leaves the scope locked.
			turn.Release();
		}
	}

	private async ValueTask InTurnAsync(string scope, Func<ValueTask> change, CancellationToken cancellationToken)
	{
		// Stored unreleased; per-scope turns accumulate for the life of this history.
		var turn = _turns.GetOrAdd(scope, _ => new SemaphoreSlim(1, 1));
		// This is the same turn as the value-returning overload, so void and value-returning
		// operations on one scope serialize with each other.
		await turn.WaitAsync(cancellationToken).ConfigureAwait(false);

		try
		{
			await change().ConfigureAwait(false);
		}
		finally
		{
			turn.Release();
		}
	}
}
