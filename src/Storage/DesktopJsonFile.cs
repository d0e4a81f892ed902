using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Storage;

/// <summary>
/// One JSON file in the folder of data.
/// </summary>
/// <remarks>
/// The writing goes to a temporary file, which replaces the target by a rename, so a file is never
/// left half written.
/// <para>
/// A file holding something other than the content the reader accepts is moved aside rather than
/// deleted, under its own name and a timestamp, and the value's default is returned in its place. A
/// missing file is not corrupt, it only gives the default.
/// </para>
/// <para>
/// What is kept is written with a pause on it: each <see cref="Keep"/> restarts the pause, and the file
/// is written once the pause has passed, unless a <see cref="FlushAsync"/> comes first, and then only
/// once. What is left is written when the file is disposed, on the shutting down of the application.
/// </para>
/// <para>
/// Readers are served what the last keeping of the file holds, not the writing already made, so a
/// burst keeps it in memory until the writing.
/// </para>
/// </remarks>
public sealed class DesktopJsonFile<T> : IDesktopPendingWriter, IDisposable, IAsyncDisposable
{
    const string extension = ".json";

    readonly JsonTypeInfo<T> _typeInfo;
    readonly T _defaultValue;
    readonly Func<T, bool> _accepts;
    readonly TimeProvider _clock;
    readonly ILogger _log;
    /// <summary>
    /// _gate serializes every disk access, across awaits too. _state guards only _kept and
    /// _pending, is held briefly and never across an await, so Keep never waits on a writing.
    /// </summary>
    readonly SemaphoreSlim _gate = new(initialCount: 1, maxCount: 1);
    readonly Lock _state = new();
    readonly IDesktopPendingWriters? _pendingWrites;
    readonly BurstWriting _burst;

    DesktopJsonReading<T>? _kept;
    Pending? _pending;
    bool _diskRead;
    int _signedUp;

    public DesktopJsonFile(
        IAppDataFolder folder,
        string fileName,
        JsonTypeInfo<T> typeInfo,
        T defaultValue,
        TimeProvider clock,
        ILogger log,
        Func<T, bool>? accepts = null,
        IDesktopPendingWriters? pendingWrites = null)
    {
        ArgumentNullException.ThrowIfNull(folder);
        ArgumentException.ThrowIfNullOrWhiteSpace(fileName);
        ArgumentNullException.ThrowIfNull(typeInfo);
        // The default is handed out as a reading's Value, so it must not be null.
        ArgumentNullException.ThrowIfNull(defaultValue);
        ArgumentNullException.ThrowIfNull(clock);
        ArgumentNullException.ThrowIfNull(log);

        // Path.Combine drops the folder when the second part is rooted, so a rooted name would
        // point away from the folder of data.
        if (Path.IsPathRooted(fileName))
        {
            throw new ArgumentException("The name of the file must be relative to the folder of data.", nameof(fileName));
        }

        FullPath = Path.Combine(folder.Path, fileName);
        _typeInfo = typeInfo;
        _defaultValue = defaultValue;
        _accepts = accepts ?? (static _ => true);
        _clock = clock;
        _log = log;
        _pendingWrites = pendingWrites;
        _burst = new BurstWriting(clock, WriteTheBurstAsync);
    }

    /// <summary>The file itself, already joined with the folder of data.</summary>
    public string FullPath { get; }

    /// <summary>Raised with the path an unreadable file was moved to.</summary>
    public event Action<string>? MovedAside;

    /// <summary>What is read when none is kept, the default on a miss.</summary>
    /// <remarks>
    /// A burst keeps what it writes until the writing, so reading serves what the last
    /// keeping of the file holds instead of an older writing.
    /// </remarks>
    public async ValueTask<DesktopJsonReading<T>> ReadAsync(CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            return await ReadUnderTheGateAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Keeps a value to write after a while, with no access to the disk.
    /// </summary>
    /// <remarks>
    /// Restarts the pause. The first keeping signs the file up for the flush at the end, later
    /// ones need not. Until the writing a reader is served the value kept instead of an older
    /// writing of the file.
    /// </remarks>
    public void Keep(T value)
    {
        ArgumentNullException.ThrowIfNull(value);

        // Interlocked.Exchange lets only the first of concurrent keepings sign up.
        if (_pendingWrites is not null && Interlocked.Exchange(ref _signedUp, 1) == 0)
        {
            _pendingWrites.SignUp(this);
        }

        using (_state.EnterScope())
        {
            _kept = new DesktopJsonReading<T> { Value = value };
            // Each keeping gets a new Pending, and Pending is compared by reference rather than by
            // the record's value equality. So two keepings of equal values are still told apart by
            // Written.
            _pending = new Pending(value);
            _burst.Ask();
        }
    }

    /// <summary>
    /// Writes a value and is not returned before the file is written.
    /// </summary>
    /// <remarks>
    /// Reads the file first, so content that cannot be read is moved aside before it is replaced.
    /// A keeping that came during the writing is still written later.
    /// </remarks>
    public async ValueTask WriteAsync(T value, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(value);

        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Taken before the writing, so Written can tell whether a keeping came in while the
            // disk was busy.
            var replaced = PendingNow();
            await ReadUnderTheGateAsync(cancellationToken).ConfigureAwait(false);
            await WriteTheDiskAsync(value, cancellationToken).ConfigureAwait(false);
            Written(value, replaced);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Writes a value at once, in the calling thread.
    /// </summary>
    /// <remarks>
    /// A keeping that came during the writing is still written later.
    /// </remarks>
    internal void Write(T value)
    {
        ArgumentNullException.ThrowIfNull(value);

        _gate.Wait();
        try
        {
            var replaced = PendingNow();
            WriteTheDisk(value);
            // The disk now holds this value, so a later reading is served from _kept without
            // opening the file.
            _diskRead = true;
            Written(value, replaced);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>Changes what the file means, reading under one gate, then writing under that same one.</summary>
    /// <remarks>
    /// The result is written like a <see cref="WriteAsync"/>.
    /// </remarks>
    public async ValueTask<T> UpdateAsync(Func<T, T> change, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(change);

        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var replaced = PendingNow();
            var reading = await ReadUnderTheGateAsync(cancellationToken).ConfigureAwait(false);
            var value = change(reading.Value);
            // A null from change throws before anything is written, so the file stays as it was.
            ArgumentNullException.ThrowIfNull(value, nameof(change));

            await WriteTheDiskAsync(value, cancellationToken).ConfigureAwait(false);
            Written(value, replaced);
            return value;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Writes what is kept, if a file was kept and was not written yet.
    /// </summary>
    /// <remarks>
    /// Cancels the pause first, so the waiting writing is made once.
    /// </remarks>
    public async ValueTask FlushAsync(CancellationToken cancellationToken)
    {
        // Cancelled first so the burst does not take the gate again for a writing that is already
        // done.
        _burst.Cancel();
        await WritePendingAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Removes the file, and the value of it is the default.
    /// </summary>
    /// <remarks>
    /// A keeping that came during the removing stays kept and is written later.
    /// </remarks>
    public async ValueTask DeleteAsync(CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Checked after the wait for the gate, which may be long. The removing itself takes
            // None, so once started it is not interrupted.
            cancellationToken.ThrowIfCancellationRequested();
            var dropped = PendingNow();

            await Task.Run(DeleteTheDisk, CancellationToken.None).ConfigureAwait(false);
            _diskRead = true;

            using (_state.EnterScope())
            {
                // Only when no keeping came during the removing. Otherwise the newer value stays
                // pending, and its writing creates the file again.
                if (ReferenceEquals(_pending, dropped))
                {
                    _pending = null;
                    _burst.Cancel();
                    _kept = new DesktopJsonReading<T> { Value = _defaultValue, Missing = true };
                }
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>Stops the burst and writes what is kept, called once on the shutting down of the application.</summary>
    /// <remarks>
    /// Takes the gate before looking at the keeping, so a writing underway is finished first.
    /// A keeping after this one stays kept and is not written.
    /// </remarks>
    public void Dispose()
    {
        // Stopped before the gate is taken, so the burst cannot start another writing after this
        // one.
        _burst.Stop();

        _gate.Wait();
        try
        {
            var pending = PendingNow();
            if (pending is null)
            {
                return;
            }

            WriteTheDisk(pending.Value);
            _diskRead = true;
            Written(pending);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            DesktopJsonFileLog.Unwritten(_log, FullPath);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>The same writing under the gate, on the way the host ends.</summary>
    public async ValueTask DisposeAsync()
    {
        _burst.Stop();
        // Uses None so the last writing is not cancelled on the way out.
        await WritePendingAsync(CancellationToken.None).ConfigureAwait(false);
    }

    /// <summary>Called by the burst once its pause has passed.</summary>
    Task WriteTheBurstAsync() => WritePendingAsync(CancellationToken.None);

    /// <summary>
    /// Writes what is kept, under the gate so a value kept in the middle of a writing waits for the next.
    /// </summary>
    async Task WritePendingAsync(CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var pending = PendingNow();
            if (pending is null)
            {
                return;
            }

            // Reads first so unreadable content is moved aside before it is replaced. Uses None so
            // a writing, once started, is made whole.
            await ReadUnderTheGateAsync(CancellationToken.None).ConfigureAwait(false);
            await WriteTheDiskAsync(pending.Value, CancellationToken.None).ConfigureAwait(false);
            Written(pending);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            DesktopJsonFileLog.Unwritten(_log, FullPath);
        }
        finally
        {
            _gate.Release();
        }
    }

    Pending? PendingNow()
    {
        using (_state.EnterScope())
        {
            return _pending;
        }
    }

    /// <summary>
    /// Marks what was written as written, unless a keeping came after it, which still is not.
    /// </summary>
    void Written(T value, Pending? replaced)
    {
        using (_state.EnterScope())
        {
            // A keeping during the writing replaced _pending. Leave _pending and _kept as they
            // are, so the newer value is still served and its burst still writes it.
            if (!ReferenceEquals(_pending, replaced))
            {
                return;
            }

            // Set even when nothing was pending, so readers are served the value just written.
            _kept = new DesktopJsonReading<T> { Value = value };

            if (_pending is not null)
            {
                _pending = null;
                _burst.Cancel();
            }
        }
    }

    /// <summary>Marks a pending writing as written, unless a keeping came after it, which still is not.</summary>
    void Written(Pending written)
    {
        using (_state.EnterScope())
        {
            if (ReferenceEquals(_pending, written))
            {
                // _kept is not touched, because it has held this value since the Keep.
                _pending = null;
            }
        }
    }

    async ValueTask<DesktopJsonReading<T>> ReadUnderTheGateAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The disk is read once per instance, and after that _kept is served. Changes made to the
        // file from outside are not seen.
        if (_diskRead)
        {
            using (_state.EnterScope())
            {
                return _kept ?? new DesktopJsonReading<T> { Value = _defaultValue, Missing = true };
            }
        }

        var reading = await ReadTheDiskAsync(cancellationToken).ConfigureAwait(false);
        _diskRead = true;

        using (_state.EnterScope())
        {
            // Kept while the disk was read: the kept value, with what the reading moved aside.
            if (_kept is not null)
            {
                return new DesktopJsonReading<T> { Value = _kept.Value, MovedAside = reading.MovedAside };
            }

            // After a move aside the file is no longer there, so later readings say Missing. Only
            // this reading carries MovedAside.
            _kept = reading.MovedAside is null
                ? reading
                : new DesktopJsonReading<T> { Value = _defaultValue, Missing = true };
            return reading;
        }
    }

    /// <summary>Reads the file from the disk, moving it aside when its content is not accepted.</summary>
    async ValueTask<DesktopJsonReading<T>> ReadTheDiskAsync(CancellationToken cancellationToken)
    {
        // The file can go between this check and the open, so FileNotFoundException is caught
        // below as well.
        if (!File.Exists(FullPath))
        {
            return new DesktopJsonReading<T> { Value = _defaultValue, Missing = true };
        }

        T? value;
        try
        {
            // Sharing ReadWrite and Delete lets another handle write, rename or remove the file
            // while it is read.
            await using var stream = new FileStream(FullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, bufferSize: 4096, FileOptions.Asynchronous);
            // A JSON null deserializes to null, which the check below treats like content that is
            // not accepted.
            value = await JsonSerializer.DeserializeAsync(stream, _typeInfo, cancellationToken).ConfigureAwait(false);
        }
        catch (FileNotFoundException)
        {
            return new DesktopJsonReading<T> { Value = _defaultValue, Missing = true };
        }
        catch (JsonException)
        {
            // What cannot be read at all is corrupt, and is moved aside the same way as content the
            // reader does not accept.
            value = default;
        }

        if (value is not null && _accepts(value))
        {
            return new DesktopJsonReading<T> { Value = value };
        }

        var movedTo = MoveAside();
        DesktopJsonFileLog.Unreadable(_log, FullPath, movedTo);

        // Raised while the gate is held, and the gate is not reentrant, so a handler must not
        // block on this file's own methods.
        MovedAside?.Invoke(movedTo);

        return new DesktopJsonReading<T> { Value = _defaultValue, MovedAside = movedTo };
    }

    /// <summary>
    /// The disk of it, another file replacing the one with the name, never one half read.
    /// </summary>
    /// <remarks>
    /// What is written leaves the directory holding only the file of the name.
    /// </remarks>
    async ValueTask WriteTheDiskAsync(T value, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        Directory.CreateDirectory(Path.GetDirectoryName(FullPath)!);

        // One temporary name per file. The gate keeps two writings of this instance from sharing
        // it.
        var temporary = FullPath + ".tmp";
        try
        {
            await using (var stream = new FileStream(temporary, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize: 4096, FileOptions.Asynchronous))
            {
                await JsonSerializer.SerializeAsync(stream, value, _typeInfo, cancellationToken).ConfigureAwait(false);
            }

            File.Move(temporary, FullPath, overwrite: true);
        }
        finally
        {
            // Removes a partial temporary after a failure. After the rename it is already gone,
            // and File.Delete does nothing for a missing file.
            File.Delete(temporary);
        }
    }

    /// <summary>The disk of it, in the calling thread.</summary>
    /// <remarks>For the writing at once done in the calling thread.</remarks>
    void WriteTheDisk(T value)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FullPath)!);

        var temporary = FullPath + ".tmp";
        try
        {
            File.WriteAllBytes(temporary, JsonSerializer.SerializeToUtf8Bytes(value, _typeInfo));
            File.Move(temporary, FullPath, overwrite: true);
        }
        finally
        {
            File.Delete(temporary);
        }
    }

    /// <summary>The disk of it, with no access to anything else. A file already gone is the lot of it.</summary>
    void DeleteTheDisk()
    {
        try
        {
            File.Delete(FullPath);
        }
        catch (DirectoryNotFoundException)
        {
            // The file is in a folder that was not created yet, so the file is not there either.
        }
    }

    /// <summary>
    /// Moves the file out of the way and returns the name it was moved under.
    /// </summary>
    /// <remarks>
    /// A timestamp on the name, and a number on that one too when two were moved in the same second.
    /// </remarks>
    string MoveAside()
    {
        var folder = Path.GetDirectoryName(FullPath)!;
        var stamp = _clock.GetLocalNow().ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
        // Only the last extension is stripped, and .json is always added. So settings.json becomes
        // settings.invalid-{stamp}.json, then settings.invalid-{stamp}-1.json for a second one in
        // the same second.
        var name = Path.GetFileNameWithoutExtension(FullPath) + ".invalid-" + stamp;

        var movedTo = Path.Combine(folder, name + extension);
        // The File.Move below does not overwrite, so a free name is found first.
        for (var sibling = 1; File.Exists(movedTo); sibling++)
        {
            movedTo = Path.Combine(folder, $"{name}-{sibling}{extension}");
        }

        File.Move(FullPath, movedTo);
        return movedTo;
    }

    /// <summary>The value waiting to be written.</summary>
    sealed record Pending(T Value);
}
