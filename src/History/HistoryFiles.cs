/*
 * Keeps a list of history entries for each scope as a JSON file under "history/<name>" in the app
 * data folder. Each entry's item is stored as a raw JSON element and read back one entry at a
 * time, so an item that no longer reads drops out alone. Attachments are separate byte files in a
 * subfolder named after the scope, one file per attachment Guid. Two case-insensitive maps keyed
 * by scope hold shared state: one holds the file objects, the other the last list read or written.
 * After the first read, reads are served from memory until DeleteAsync clears both maps.
 */
namespace Jalronor.Sdk.Desktop.History;

using System.Globalization;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;

internal sealed class HistoryFiles<T>(
    IAppDataFolder folder, string name, JsonTypeInfo<T> typeInfo, TimeProvider clock, ILogger log) : IHistoryStore<T>
{
    const string AttachmentExtension = ".bin";

    readonly IAppDataFolder _folder = folder;

    readonly JsonTypeInfo<T> _typeInfo = typeInfo;

    readonly TimeProvider _clock = clock;

    readonly ILogger _log = log;

    /// <summary>
    /// One file object per scope, created on first use by FileOf; the case-insensitive comparer
    /// makes "Main" and "main" share it.
    /// </summary>
    readonly ConcurrentDictionary<string, DesktopJsonFile<HistoryRecord>> _files = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Holds the last list read or written for each scope; ReadAsync returns it without touching
    /// disk.
    /// </summary>
    readonly ConcurrentDictionary<string, IReadOnlyList<HistoryEntry<T>>> _entries = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Absolute path used for direct file work; RelativeFolder is the same path relative to the app
    /// data folder, which is the form FileOf hands to the JSON file.
    /// </summary>
    string Folder { get; } = System.IO.Path.Combine(folder.Path, "history", name);

    string RelativeFolder { get; } = System.IO.Path.Combine("history", name);

    public async ValueTask<HistoryReading<T>> ReadAsync(string scope, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A cached hit carries no MovedAside value, so that flag can only be seen on the first
        // read of a scope.
        if (_entries.TryGetValue(scope, out IReadOnlyList<HistoryEntry<T>>? cached))
        {
            return new() { Entries = cached };
        }

        DesktopJsonReading<HistoryRecord> reading = await FileOf(scope).ReadAsync(cancellationToken).ConfigureAwait(false);
        List<HistoryEntry<T>> entries = [];
        // EntryOf gives null for unreadable items and OfType drops them: five stored entries with
        // one bad item read back as four.
        entries.AddRange(reading.Value.Entries.Select(EntryOf).OfType<HistoryEntry<T>>());
        IReadOnlyList<HistoryEntry<T>> ordered = [.. entries];
        _entries[scope] = ordered;
        return new() { Entries = ordered, MovedAside = reading.MovedAside };
    }

    public async ValueTask WriteAsync(
        string scope, IReadOnlyList<HistoryEntry<T>> entries, CancellationToken cancellationToken
    )
    {
        HistoryRecord record = new()
        {
            Entries = [.. entries.Select(RecordOf)]
        };

        // The disk write comes first, so if it throws, the cache keeps the previous list.
        await FileOf(scope).WriteAsync(record, cancellationToken).ConfigureAwait(false);
        // Copied into a new list, so later changes to the caller's list do not reach the cache.
        _entries[scope] = [.. entries];
    }

    public async ValueTask WriteAttachmentAsync(
        string scope, Guid attachment, ReadOnlyMemory<byte> content, CancellationToken cancellationToken
    )
    {
        cancellationToken.ThrowIfCancellationRequested();
        string path = AttachmentOf(scope, attachment);
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path)!);
        // The content goes to a sibling temporary file and replaces the real file only after it is
        // fully written.
        string temporary = path + ".tmp";
        try
        {
            await using (FileStream stream = new(
                temporary, FileMode.Create, FileAccess.Write, FileShare.None,
                4096, FileOptions.WriteThrough | FileOptions.Asynchronous))
            {
                await stream.WriteAsync(content, cancellationToken).ConfigureAwait(false);
            }

            System.IO.File.Move(temporary, path, overwrite: true);
        }
        finally
        {
            // After a successful move the temporary file is gone and the delete does nothing;
            // after a failure it removes the partial file.
            System.IO.File.Delete(temporary);
        }
    }

    public async ValueTask<byte[]?> ReadAttachmentAsync(
        string scope, Guid attachment, long offset, int? length, CancellationToken cancellationToken
    )
    {
        ArgumentOutOfRangeException.ThrowIfNegative(offset);
        if (length is { } requested)
        {
            ArgumentOutOfRangeException.ThrowIfNegative(requested);
        }

        cancellationToken.ThrowIfCancellationRequested();

        SafeFileHandle handle;
        try
        {
            // The share flags let another caller replace or delete the attachment while this read
            // holds it open.
            handle = System.IO.File.OpenHandle(
                AttachmentOf(scope, attachment), FileMode.Open, FileAccess.Read,
                FileShare.ReadWrite | FileShare.Delete, FileOptions.Asynchronous);
        }
        catch (Exception e) when (e is FileNotFoundException or DirectoryNotFoundException)
        {
            // A missing attachment or folder gives null rather than an exception.
            return null;
        }

        using (handle)
        {
            // With a 100-byte file and offset 30, remaining is 70; a length of 50 gives a 50-byte
            // array. With offset 120, remaining is 0 and the result is empty. A null length caps
            // the array at int.MaxValue.
            long remaining = Math.Max(0, RandomAccess.GetLength(handle) - offset);
            byte[] part = new byte[(int)Math.Min(remaining, length ?? int.MaxValue)];
            int read = 0;
            while (read < part.Length)
            {
                int filled = await RandomAccess.ReadAsync(
                    handle, part.AsMemory(read), offset + read, cancellationToken).ConfigureAwait(false);

                // Zero bytes read means end of file.
                if (filled == 0)
                {
                    break;
                }

                read += filled;
            }

            // The file can have shrunk between the length check and the read.
            return read == part.Length ? part : part[..read];
        }
    }

    public async ValueTask DeleteAttachmentAsync(
        string scope, Guid attachment, CancellationToken cancellationToken
    )
    {
        string path = AttachmentOf(scope, attachment);
        // The synchronous delete runs on the thread pool; the token only keeps it from starting.
        await Task.Run(() => DeleteTheFile(path), cancellationToken).ConfigureAwait(false);
    }

    public async ValueTask DeleteAttachmentsAsync(string scope, CancellationToken cancellationToken)
    {
        await Task.Run(() => DeleteTheAttachments(scope), cancellationToken).ConfigureAwait(false);
    }

    public async ValueTask DeleteAsync(string scope, CancellationToken cancellationToken)
    {
        await Task.Run(
            () =>
            {
                // Removes the scope's JSON file and any copies matching "<scope>.invalid-*.json",
                // then the attachment folder.
                DeleteTheFile(System.IO.Path.Combine(Folder, scope + ".json"));
                if (System.IO.Directory.Exists(Folder))
                {
                    foreach (string invalid in System.IO.Directory.EnumerateFiles(Folder, scope + ".invalid-*.json"))
                    {
                        System.IO.File.Delete(invalid);
                    }
                }

                DeleteTheAttachments(scope);
            },
            cancellationToken).ConfigureAwait(false);

        // The maps are cleared only after the disk work, so the next read builds a new file object
        // and reloads.
        _files.TryRemove(scope, out _);
        _entries.TryRemove(scope, out _);
    }

    static void DeleteTheFile(string path)
    {
        if (System.IO.File.Exists(path))
        {
            System.IO.File.Delete(path);
        }
    }

    void DeleteTheAttachments(string scope)
    {
        string folder = System.IO.Path.Combine(Folder, scope);
        if (System.IO.Directory.Exists(folder))
        {
            System.IO.Directory.Delete(folder, recursive: true);
        }
    }

    /// <summary>
    /// The predicate rejects a record whose Entries list is null or holds a null entry;
    /// HistoryRecord.Empty is passed as the fallback.
    /// </summary>
    DesktopJsonFile<HistoryRecord> FileOf(string scope) => _files.GetOrAdd(
        scope,
        static (scope, files) => new DesktopJsonFile<HistoryRecord>(
            files._folder, System.IO.Path.Combine(files.RelativeFolder, scope + ".json"),
            HistoryJsonContext.Default.HistoryRecord,
            HistoryRecord.Empty,
            files._clock,
            files._log,
            record => record.Entries is not null && record.Entries.All(entry => entry is not null)),
        this);

    /// <summary>
    /// The "D" format gives the hyphenated Guid, and the invariant culture keeps the name the same
    /// on every machine.
    /// </summary>
    string AttachmentOf(string scope, Guid attachment) => System.IO.Path.Combine(
        Folder, scope, attachment.ToString("D", CultureInfo.InvariantCulture) + AttachmentExtension);

    [SuppressMessage("Style", "IDE0045:Convert to conditional expression", Justification = "Readable as it is.")]
    HistoryEntry<T>? EntryOf(HistoryRecordEntry kept)
    {
        T item;
        try
        {
            T? value = JsonSerializer.Deserialize(kept.Item, _typeInfo);
            if (value is null)
            {
                return null;
            }

            item = value;
        }
        catch (Exception e) when (e is JsonException or NotSupportedException or ArgumentException or InvalidOperationException)
        {
            // A run saved by an older shape of the type no longer reads; keep the rest of the
            // history rather than losing all of it.
            return null;
        }

        return new()
        {
            Id = kept.Id,
            LastRun = kept.LastRun,
            Runs = kept.Runs,
            HasAttachment = kept.HasAttachment,
            Attachment = kept.HasAttachment ? (kept.Attachment ?? kept.Id) : null,
            Item = item
        };
    }

    /// <summary>
    /// The item is serialized with the same type info that EntryOf uses to read it back.
    /// </summary>
    HistoryRecordEntry RecordOf(HistoryEntry<T> entry) => new()
    {
        Id = entry.Id,
        LastRun = entry.LastRun,
        Runs = entry.Runs,
        HasAttachment = entry.HasAttachment,
        Attachment = entry.Attachment,
        Item = JsonSerializer.SerializeToElement(entry.Item, _typeInfo)
    };
}
