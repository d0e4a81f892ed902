/*
 * Keeps each scope's editor session in one JSON file and holds its contents in memory after the
 * first read. Every public call waits on a one-slot semaphore, gets the cached state through
 * KeptAsync, and then acts on it. KeptAsync reads the file once and, when an earlier store exists,
 * may import from it or rewrite what was read. Saves change the cache and mark it pending, leaving
 * the disk write to the burst callback, FlushAsync or disposal. Updates and forgets write the file
 * first and only then replace the cache. Every write leaves out scopes whose stored JSON cannot be
 * deserialized.
 */
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Sessions;

/// <summary>
/// Keeps the working sessions across runs in a single file, where every write rewrites the whole of it.
/// When the file is missing and an earlier store is given, the sessions it holds are brought in. Saves
/// are gathered into a burst and written later; updates and forgetting are written at once.
/// </summary>
/// <typeparam name="TSession">The kind of session kept for each scope.</typeparam>
internal sealed class EditorSessionsFile<TSession> : IEditorSessionStore<TSession>, IEditorSessionForgetting, IDesktopPendingWriter, IDisposable, IAsyncDisposable
	where TSession : class
{ /// The file the sessions are kept in.
	public const string FileName = "editor-sessions.json";
	private readonly DesktopJsonFile<EditorSessionsRecord> _file;
	private readonly JsonTypeInfo<TSession> _typeInfo;
	private readonly TSession _fresh;
	private readonly IEarlierEditorSessions<TSession>? _earlier;
	private readonly ILogger _log;
	/// <summary>
	/// Null until the first call reads the file. WriteAsync replaces it as a whole, while Save
	/// changes it in place.
	/// </summary>
	private Kept? _kept;
	/// <summary>
	/// True while the cache holds changes that are not on disk. Saves and failed writes in
	/// WriteOrLogAsync set it, and any successful whole-file write clears it.
	/// </summary>
	private bool _pending;
	/// <summary>
	/// Guards _kept and _pending for every path, including burst writes, so a timed write cannot
	/// interleave with a save or an update.
	/// </summary>
	private readonly SemaphoreSlim _turn = new(1, 1);
	private readonly BurstWriting _burst;
	public EditorSessionsFile(DesktopJsonFile<EditorSessionsRecord> file, JsonTypeInfo<TSession> typeInfo, TSession fresh,
		IEarlierEditorSessions<TSession>? earlier, TimeProvider clock, ILogger log)
	{ _file = file;
		_typeInfo = typeInfo;
		_fresh = fresh;
		_earlier = earlier;
		_log = log;
		// The callback is the overload without a token, so burst writes run uncancelled.
		_burst = new BurstWriting(clock, WriteTheBurstAsync); }
	public async ValueTask<EditorSessions<TSession>> ReadAsync(CancellationToken cancellationToken)
	{ await _turn.WaitAsync(cancellationToken).ConfigureAwait(false);
		try
		{ Kept kept = await KeptAsync(cancellationToken).ConfigureAwait(false);
			return WholeOf(kept); }
		finally { _turn.Release(); }
	}
	public async ValueTask<TSession> ReadAsync(string scope, CancellationToken cancellationToken)
	{ ArgumentNullException.ThrowIfNull(scope);
		await _turn.WaitAsync(cancellationToken).ConfigureAwait(false);
		try
		{ Kept kept = await KeptAsync(cancellationToken).ConfigureAwait(false);
			// An unknown or unreadable scope yields the same _fresh instance every time.
			return SessionOf(kept, scope) ?? _fresh; }
		finally { _turn.Release(); }
	}
	public async ValueTask<EditorSessions<TSession>> UpdateAsync(Func<EditorSessions<TSession>, EditorSessions<TSession>> change, CancellationToken cancellationToken)
	{ ArgumentNullException.ThrowIfNull(change);
		await _turn.WaitAsync(cancellationToken).ConfigureAwait(false);
		try
		{ Kept kept = await KeptAsync(cancellationToken).ConfigureAwait(false);
			EditorSessions<TSession> before = WholeOf(kept);
			// The change runs while the turn is held, so it must not call back into this store:
			// SemaphoreSlim is not reentrant and the call would wait forever.
			EditorSessions<TSession> after = change(before);
			ArgumentNullException.ThrowIfNull(after, nameof(change));
			// Returning the very same instance skips the write. If the write throws, the exception
			// reaches the caller and _kept stays as it was.
			if (!ReferenceEquals(after, before)) await WriteAsync(kept.Changed(before, after, _typeInfo), cancellationToken).ConfigureAwait(false);
			return after; }
		finally { _turn.Release(); }
	}
	public async ValueTask SaveAsync(string scope, TSession session, CancellationToken cancellationToken)
	{ ArgumentNullException.ThrowIfNull(scope);
		ArgumentNullException.ThrowIfNull(session);
		await _turn.WaitAsync(cancellationToken).ConfigureAwait(false);
		try
		{ Kept kept = await KeptAsync(cancellationToken).ConfigureAwait(false);
			kept.Save(scope, session, _typeInfo);
			_pending = true;
			// Only the cache changes here. The file still holds the old session until a burst,
			// flush, update, forget or disposal writes.
			_burst.Ask(); }
		finally { _turn.Release(); }
	}
	public async ValueTask ForgetAsync(string scope, CancellationToken cancellationToken)
	{ ArgumentNullException.ThrowIfNull(scope);
		await _turn.WaitAsync(cancellationToken).ConfigureAwait(false);
		try
		{ Kept kept = await KeptAsync(cancellationToken).ConfigureAwait(false);
			// Forgetting an unknown scope writes nothing. A forget write also carries any pending
			// saves, because the whole cache is written.
			if (kept.Written.ContainsKey(scope)) await WriteAsync(kept.Without(scope), cancellationToken).ConfigureAwait(false); }
		finally { _turn.Release(); }
	}
	public void Dispose()
	{ _burst.Stop();
		// Blocks until any call holding the turn finishes, then writes pending changes
		// synchronously. Only I/O and access failures are logged; other errors propagate.
		_turn.Wait();
		try { if (_pending && _kept is not null) { _file.Write(RecordOf(_kept)); _pending = false; } }
		catch (IOException) { EditorSessionsFileLog.Unwritten(_log, _file.FullPath); }
		catch (UnauthorizedAccessException) { EditorSessionsFileLog.Unwritten(_log, _file.FullPath); }
		finally { _turn.Release(); }}
	public async ValueTask DisposeAsync()
	{ _burst.Stop();
		await WriteTheBurstAsync(CancellationToken.None).ConfigureAwait(false); }
	public async ValueTask FlushAsync(CancellationToken cancellationToken)
	{ _burst.Cancel();
		await WriteTheBurstAsync(cancellationToken).ConfigureAwait(false); }
	private Task WriteTheBurstAsync() => WriteTheBurstAsync(CancellationToken.None);
	private async Task WriteTheBurstAsync(CancellationToken cancellationToken)
	{ await _turn.WaitAsync(cancellationToken).ConfigureAwait(false);
		try
		{ if (_pending && _kept is not null) { await _file.WriteAsync(RecordOf(_kept), CancellationToken.None).ConfigureAwait(false);
				_pending = false; } }
		catch (IOException) { EditorSessionsFileLog.Unwritten(_log, _file.FullPath); }
		catch (UnauthorizedAccessException) { EditorSessionsFileLog.Unwritten(_log, _file.FullPath); }
		finally { _turn.Release(); }}
	/// <summary>
	/// Errors propagate and leave _kept and _pending untouched. Clearing _pending is correct
	/// because next carries every earlier save.
	/// </summary>
	private async ValueTask WriteAsync(Kept next, CancellationToken cancellationToken)
	{ await _file.WriteAsync(RecordOf(next), cancellationToken).ConfigureAwait(false);
		_kept = next;
		_pending = false; }
	private async ValueTask<Kept> KeptAsync(CancellationToken cancellationToken)
	{ if (_kept is { } already) return already;
		DesktopJsonReading<EditorSessionsRecord> reading = await _file.ReadAsync(cancellationToken).ConfigureAwait(false);
		Kept read = Kept.Of(reading.Value);
		// With no earlier store, or a file that was neither missing nor moved aside, what was read
		// is used without writing. A moved-aside file with no earlier store is also used
		// unwritten.
		if (_earlier is null || reading.MovedAside is null && !reading.Missing) return _kept = read;
		// A moved-aside file is rewritten from what was read, without consulting the earlier
		// store.
		if (reading.MovedAside is not null) return await WriteOrLogAsync(read, cancellationToken).ConfigureAwait(false);
		IReadOnlyDictionary<string, TSession>? earlier;
		try { earlier = await _earlier.ReadAsync(cancellationToken).ConfigureAwait(false); }
		catch (Exception error) when (error is not OperationCanceledException)
		{ EditorSessionsFileLog.EarlierUnreadable(_log, _file.FullPath, error.GetType().Name);
			return _kept = read; }
		if (earlier is null) return _kept = read;
		EditorSessions<TSession> earlierSessions = EditorSessions<TSession>.Of(_fresh, earlier);
		// The earlier sessions replace everything that was read, and scopes found only in the read
		// file drop out.
		return await WriteOrLogAsync(read.Changed(WholeOf(read), earlierSessions, _typeInfo), cancellationToken).ConfigureAwait(false); }
	private async ValueTask<Kept> WriteOrLogAsync(Kept kept, CancellationToken cancellationToken)
	{ _kept = kept;
		try { await _file.WriteAsync(RecordOf(kept), cancellationToken).ConfigureAwait(false); }
		catch (IOException) { EditorSessionsFileLog.Unwritten(_log, _file.FullPath); _pending = true; }
		catch (UnauthorizedAccessException) { EditorSessionsFileLog.Unwritten(_log, _file.FullPath); _pending = true; }
		return kept; }
	/// The sessions the working file holds, built once and kept.
	private EditorSessions<TSession> WholeOf(Kept kept)
	{ if (kept.Whole is { } whole) return whole;
		Dictionary<string, TSession> scopes = new(StringComparer.Ordinal);
		foreach (string scope in kept.Written.Keys)
		{ TSession? session = SessionOf(kept, scope);
			// Scopes whose element fails to deserialize are left out and read as fresh.
			if (session is not null) scopes[scope] = session; }
		return kept.Whole = EditorSessions<TSession>.Of(_fresh, scopes); }
	/// The session each scope holds, deserialized once and kept.
	private TSession? SessionOf(Kept kept, string scope)
	{ if (kept.Read.TryGetValue(scope, out TSession? read)) return read;
		// An unknown scope returns null without caching it. A failed deserialization is cached as
		// null, so it is not retried.
		if (!kept.Written.TryGetValue(scope, out JsonElement element)) return null;
		TSession? session;
		try { session = element.Deserialize(_typeInfo);}
		catch (Exception error) when (error is JsonException or NotSupportedException or ArgumentException or InvalidOperationException) { session = null; }
		return kept.Read[scope] = session; }
	/// What cannot be read the way the kind prescribes is left out, so that scope starts fresh.
	private EditorSessionsRecord RecordOf(Kept kept) => new() { Scopes = kept.Written.Where(scope => SessionOf(kept, scope.Key) is not null)
	.ToDictionary(scope => scope.Key, scope => scope.Value, StringComparer.Ordinal) };
	/// What is kept: the written elements, the sessions read from them, and the whole sessions once built.
	private sealed class Kept
	{ public required Dictionary<string, JsonElement> Written { get; init; }
		/// <summary>
		/// Holds deserialized sessions keyed like Written, including null entries for elements that
		/// failed.
		/// </summary>
		public required Dictionary<string, TSession?> Read { get; init; }
		/// <summary>
		/// Null until WholeOf builds it. Save and Without keep it in step once it exists.
		/// </summary>
		public EditorSessions<TSession>? Whole { get; set; }
		public static Kept Of(EditorSessionsRecord record) => new() { Written = new Dictionary<string, JsonElement>(record.Scopes, StringComparer.Ordinal),
			Read = new Dictionary<string, TSession?>(StringComparer.Ordinal) };
		public void Save(string scope, TSession session, JsonTypeInfo<TSession> typeInfo)
		{ Written[scope] = JsonSerializer.SerializeToElement(session, typeInfo);
			Read[scope] = session;
			Whole = Whole?.Saved(scope, session); }
		/// The kept for the changed sessions: a scope whose session is the same instance as before keeps its
		/// stored element; every other scope is serialized anew.
		public Kept Changed(EditorSessions<TSession> whole, EditorSessions<TSession> changed, JsonTypeInfo<TSession> typeInfo)
		{ Dictionary<string, JsonElement> written = new(StringComparer.Ordinal);
			Dictionary<string, TSession?> read = new(StringComparer.Ordinal);
			foreach ((string scope, TSession session) in changed.Scopes)
			{ written[scope] = whole.Scopes.TryGetValue(scope, out TSession? was) && ReferenceEquals(was, session) && Written.TryGetValue(scope, out JsonElement stored)
					? stored : JsonSerializer.SerializeToElement(session, typeInfo);
				read[scope] = session; }
			return new Kept { Written = written, Read = read, Whole = changed}; }
		public Kept Without(string scope)
		{ Dictionary<string, JsonElement> written = new(Written, StringComparer.Ordinal);
			Dictionary<string, TSession?> read = new(Read, StringComparer.Ordinal);
			written.Remove(scope);
			read.Remove(scope);
			return new Kept { Written = written, Read = read, Whole = Whole?.Without(scope) }; }}
}

/// Desktop session-store diagnostics.
internal static partial class EditorSessionsFileLog
{[LoggerMessage(EventId = 1, Level = LogLevel.Warning, Message = "The sessions of before could not be brought into {Path} ({Failure}); every scope is fresh.")]
	public static partial void EarlierUnreadable(ILogger log, string path, string failure);
	/// <summary>
	/// Every path that catches an I/O or access failure on write logs through this message.
	/// </summary>
	[LoggerMessage(EventId = 2, Level = LogLevel.Warning, Message = "The sessions could not be written into {Path}; they are used unwritten.")]
	public static partial void Unwritten(ILogger log, string path);}
