using System.Collections.Immutable;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>
/// The window arrangement kept in one document file, several scopes in it (the disk format laid out
/// on <see cref="WindowLayoutRecords"/>). A failure to save it never shuts the application.
/// </summary>
internal sealed class WindowArrangementFile : IWindowArrangementStore, IDesktopPendingWriter, IDisposable, IAsyncDisposable
{
	/// <summary>The name of the window arrangement file.</summary>
	public const string FileName = "window-layout.json";

	private readonly DesktopJsonFile<WindowLayoutRecord> _file;
	private readonly WindowArrangement _declared;
	private readonly IEarlierWindowLayout? _earlier;
	private readonly JsonTypeInfo<WindowArrangementRecord> _scopes;
	private readonly TimeProvider _clock;
	private readonly ILogger _log;

	/// <summary>
	/// Every public member takes this one turn before touching _kept, _pending or the file, so a
	/// burst write never runs during a read, an update or a save.
	/// </summary>
	private readonly SemaphoreSlim _turn = new(1, 1);
	private BurstWriting? _burst;
	private Kept? _kept;
	/// <summary>
	/// True while the kept copy holds saves that are not yet on the disk. SaveAsync sets it, and a
	/// completed write clears it.
	/// </summary>
	private bool _pending;

	public WindowArrangementFile(
		DesktopJsonFile<WindowLayoutRecord> file, WindowArrangement declared, IEarlierWindowLayout? earlier,
		JsonTypeInfo<WindowArrangementRecord> scopes, TimeProvider clock, ILogger log)
	{
		_file = file;
		_declared = declared;
		_earlier = earlier;
		_scopes = scopes;
		_clock = clock;
		_log = log;
	}

	/// <summary>Gathers a burst of saves into one write.</summary>
	private BurstWriting Burst => LazyInitializer.EnsureInitialized(ref _burst, () => new BurstWriting(_clock, WriteTheBurstAsync));

	/// <inheritdoc/>
	public async ValueTask<WindowArrangements> ReadAsync(CancellationToken cancellationToken)
	{
		// Holds the turn while reading, so the read never sees an arrangement written but not yet
		// laid down in the kept copy.
		await _turn.WaitAsync(cancellationToken).ConfigureAwait(false);
		try
		{
			var kept = await KeptAsync(cancellationToken).ConfigureAwait(false);
			return WholeOf(kept);
		}
		finally
		{
			_turn.Release();
		}
	}

	/// <inheritdoc/>
	///
	/// <remarks>
	/// Only the scope comes out of the kept copy, not its untouched elements one by one, so the other
	/// scopes are read only when they are asked for.
	/// </remarks>
	public async ValueTask<WindowArrangement> ReadAsync(string scope, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(scope);
		await _turn.WaitAsync(cancellationToken).ConfigureAwait(false);
		try
		{
			var kept = await KeptAsync(cancellationToken).ConfigureAwait(false);
			return ScopeOf(kept, scope) ?? kept.Default;
		}
		finally
		{
			_turn.Release();
		}
	}

	/// <inheritdoc/>
	public async ValueTask<WindowArrangements> UpdateAsync(
		Func<WindowArrangements, WindowArrangements> change, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(change);
		await _turn.WaitAsync(cancellationToken).ConfigureAwait(false);
		try
		{
			var kept = await KeptAsync(cancellationToken).ConfigureAwait(false);
			var current = WholeOf(kept);
			var changed = change(current);
			ArgumentNullException.ThrowIfNull(changed, nameof(change));
			// Returning the same instance counts as no change, so nothing is written.
			// WindowArrangements.Without returns itself for an absent scope for this reason.
			if (!ReferenceEquals(changed, current))
			{
				var written = Kept.Of(changed);
				// The write comes before _kept is replaced and is not caught here. A failing write
				// therefore leaves the kept copy as it was and reaches the caller.
				await _file.WriteAsync(RecordOf(written), cancellationToken).ConfigureAwait(false);
				_kept = written;
				// The whole document was just written, so a burst still waiting has nothing left
				// to lay down.
				_pending = false;
			}
			return changed;
		}
		finally
		{
			_turn.Release();
		}
	}

	/// <inheritdoc/>
	public async ValueTask SaveAsync(string scope, WindowArrangement arrangement, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(scope);
		ArgumentNullException.ThrowIfNull(arrangement);
		await _turn.WaitAsync(cancellationToken).ConfigureAwait(false);
		try
		{
			var kept = await KeptAsync(cancellationToken).ConfigureAwait(false);
			// Save changes the kept copy in place.
			kept.Save(scope, arrangement);
			// KeptAsync can return a copy it did not store, when the earlier geometry failed or
			// its write failed. Storing it here makes the save stick.
			_kept = kept;
			_pending = true;
			Burst.Ask();
		}
		finally
		{
			_turn.Release();
		}
	}

	/// <inheritdoc/>
	public async ValueTask FlushAsync(CancellationToken cancellationToken)
	{
		// The waiting burst is dropped and the write happens now, so the same saves are not
		// written twice.
		Burst.Cancel();
		await WriteTheBurstAsync(cancellationToken).ConfigureAwait(false);
	}

	/// <inheritdoc/>
	public void Dispose()
	{
		Burst.Stop();
		// Blocks until the turn is free, so a burst write already running finishes before the last
		// write.
		_turn.Wait();
		try
		{
			if (_pending && _kept is { } kept)
			{
				_file.Write(RecordOf(kept));
				_pending = false;
			}
		}
		catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
		{
			// The last arrangement is lost.
			WindowArrangementFileLog.Unwritten(_log, _file.FullPath);
		}
		finally
		{
			_turn.Release();
		}
	}

	/// <inheritdoc/>
	public async ValueTask DisposeAsync()
	{
		Burst.Stop();
		// Pending saves are written with no cancellation. A failure is logged and not thrown.
		await WriteTheBurstAsync().ConfigureAwait(false);
	}

	/// <summary>
	/// The burst and DisposeAsync write with no cancellation.
	/// </summary>
	private Task WriteTheBurstAsync() => WriteTheBurstAsync(CancellationToken.None);

	/// <summary>Writes the kept copy to the disk when it was touched since the last written one, on the turn.</summary>
	private async Task WriteTheBurstAsync(CancellationToken cancellationToken)
	{
		await _turn.WaitAsync(cancellationToken).ConfigureAwait(false);
		try
		{
			if (_pending && _kept is { } kept)
			{
				// The token only bounds the wait for the turn. Once the turn is held, the write is
				// never cut off half-way.
				await _file.WriteAsync(RecordOf(kept), CancellationToken.None).ConfigureAwait(false);
				_pending = false;
			}
		}
		catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
		{
			// The last arrangement is lost.
			WindowArrangementFileLog.Unwritten(_log, _file.FullPath);
		}
		finally
		{
			_turn.Release();
		}
	}

	/// <summary>The kept copy, read from the disk once, or brought in from the earlier one.</summary>
	private async ValueTask<Kept> KeptAsync(CancellationToken cancellationToken)
	{
		if (_kept is { } kept)
		{
			return kept;
		}

		var reading = await _file.ReadAsync(cancellationToken).ConfigureAwait(false);
		var read = Kept.Of(reading.Value, _declared);
		// No earlier window geometry and the file had its own place either way: there is nothing to
		// bring in.
		if (_earlier is null || (reading.MovedAside is null && !reading.Missing))
		{
			return _kept = read;
		}
		// When the file's content was moved aside, what was read is written anew and the earlier
		// geometry is never brought in. It is brought in only when the file is missing.
		if (reading.MovedAside is not null)
		{
			return await WriteOrKeepAsync(read, cancellationToken).ConfigureAwait(false);
		}

		WindowArrangements? whole;
		try
		{
			whole = await _earlier.ReadAsync(_declared, cancellationToken).ConfigureAwait(false);
		}
		catch (Exception failure) when (failure is not OperationCanceledException)
		{
			// A geometry that cannot be read is one not brought in: the declared one is used.
			WindowArrangementFileLog.EarlierUnreadable(_log, _file.FullPath, failure.GetType().Name);
			// Not stored in _kept, so the next access reads the file again and tries the earlier
			// geometry once more.
			return read;
		}
		// With no earlier geometry, nothing is written and the file stays missing.
		if (whole is null)
		{
			return _kept = read;
		}

		// Passing the earlier arrangements through the disk format and back keeps only what the
		// file holds, so the next start reads the same thing.
		var brought = WindowLayoutRecords.Read(WindowLayoutRecords.Write(whole), _declared);
		return await WriteOrKeepAsync(Kept.Of(brought), cancellationToken).ConfigureAwait(false);
	}

	/// <summary>The same arrangement, written to the disk now when that succeeds.</summary>
	private async ValueTask<Kept> WriteOrKeepAsync(Kept kept, CancellationToken cancellationToken)
	{
		try
		{
			await _file.WriteAsync(RecordOf(kept), cancellationToken).ConfigureAwait(false);
			// Stored only after a write succeeds. After a failure, the next access reads the disk
			// and tries to bring the arrangement in again.
			_kept = kept;
		}
		catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
		{
			// The arrangements are used unwritten.
			WindowArrangementFileLog.Unwritten(_log, _file.FullPath);
		}
		return kept;
	}

	private WindowArrangements WholeOf(Kept kept)
	{
		// Built once per kept copy. Save keeps it in step afterwards.
		if (kept.Whole is { } whole)
		{
			return whole;
		}

		var scopes = new Dictionary<string, WindowArrangement>(StringComparer.Ordinal);
		foreach (var scope in kept.Written.Keys)
		{
			var arrangement = ScopeOf(kept, scope);
			if (arrangement is not null)
			{
				scopes[scope] = arrangement;
			}
		}
		return kept.Whole = WindowArrangements.Of(kept.Default, scopes);
	}

	/// <summary>The arrangement of a scope, read the first time it is asked for.</summary>
	private WindowArrangement? ScopeOf(Kept kept, string scope)
	{
		// The readings are checked first. A saved scope has only a default JsonElement in Written,
		// which cannot be parsed.
		if (kept.Read.TryGetValue(scope, out var arrangement))
		{
			return arrangement;
		}
		if (!kept.Written.TryGetValue(scope, out var element))
		{
			return null;
		}
		var made = WindowLayoutRecords.ScopeOf(element, _declared, _scopes);
		kept.Read[scope] = made;
		return made;
	}

	/// <summary>
	/// A scope saved or made in memory is serialized anew. Any other scope goes back to the disk as
	/// the very element it was read as.
	/// </summary>
	private WindowLayoutRecord RecordOf(Kept kept) => WindowLayoutRecords.Write(
		kept.Default, (
			from scope in kept.Written.Keys
			let arrangement = ScopeOf(kept, scope)
			where arrangement is not null
			select (scope, arrangement)).ToDictionary(
				pair => pair.scope,
				pair => kept.Fresh.Contains(pair.scope) || !kept.Written.TryGetValue(pair.scope, out var element)
					? JsonSerializer.SerializeToElement(WindowLayoutRecords.RecordOf(pair.arrangement!), _scopes)
					: element,
				StringComparer.Ordinal));

	/// <summary>The arrangement kept in the memory, element by element as a scope is touched.</summary>
	/// <remarks>
	/// A scope not yet read is not in the dictionary of the readings, only its element straight out of
	/// the document; a scope not saved since goes back to the disk as the same element.
	/// </remarks>
	private sealed class Kept
	{
		public required WindowArrangement Default { get; set; }
		/// <summary>
		/// Holds default(JsonElement) for every scope listed in Fresh.
		/// </summary>
		public required System.Collections.Generic.Dictionary<string, JsonElement> Written { get; init; }
		public required System.Collections.Generic.Dictionary<string, WindowArrangement> Read { get; init; }
		public HashSet<string> Fresh { get; } = new(StringComparer.Ordinal);
		/// <summary>
		/// Null until WholeOf builds it.
		/// </summary>
		public WindowArrangements? Whole { get; set; }

		/// <summary>What a document read from the disk keeps.</summary>
		public static Kept Of(WindowLayoutRecord record, WindowArrangement declared) => new()
		{
			Default = WindowLayoutRecords.DefaultOf(record, declared),
			Written = new(record.Scopes, StringComparer.Ordinal),
			Read = new(StringComparer.Ordinal)
		};

		/// <summary>The arrangements as given, every element written out for a scope made in the memory.</summary>
		public static Kept Of(WindowArrangements arrangements)
		{
			var kept = new Kept
			{
				Default = arrangements.Default,
				Written = arrangements.Scopes.ToDictionary(scope => scope.Key, _ => default(JsonElement), StringComparer.Ordinal),
				Read = arrangements.Scopes.ToDictionary(scope => scope.Key, scope => scope.Value, StringComparer.Ordinal),
				Whole = arrangements
			};
			kept.Fresh.UnionWith(arrangements.Scopes.Keys);
			return kept;
		}

		/// <summary>After saving an arrangement to one scope.</summary>
		public void Save(string scope, WindowArrangement arrangement)
		{
			// The default follows each saved arrangement, so a view without one opens as the last
			// saved view left it.
			Default = arrangement.AsDefaultAfter(Default);
			Written[scope] = default;
			Read[scope] = arrangement;
			Fresh.Add(scope);
			// Left null if it was never built. WholeOf builds it from the scopes later.
			Whole = Whole?.Saved(scope, arrangement);
		}
	}
}
