using System.Text;

using Jalronor.Sdk.Desktop.Machine;
using Jalronor.Sdk.Desktop.Storage;

namespace Jalronor.Sdk.Desktop.Logs;

// Writes the file down.
//
// The log lives in a "logs" folder beneath the app's data folder, whose
// location is asked for once, up front.
//
// Once the file is over the size limit, the next write moves it to its
// .previous companion — replacing whatever was there — and starts a new
// file, so the newest entry is always in the file itself.

// Writes from anywhere in the app and not only from an ILogger.
internal sealed class DesktopLogWriter : IDesktopPendingWriter, IDisposable
{
    // The size the log file keeps to.
    public const long Limit = 1_048_576;

    // Beneath the app's own data folder.
    private const string Folder = "logs";
    /// <summary>
    /// The current file and its one previous copy: at most about twice the limit is kept on disk.
    /// </summary>
    private const string FileName = "app.log";
    private const string PreviousFileName = "app.previous.log";

    // Serializes every writer's look at the file, its move and its append.
    private static readonly Lock Disk = new();
    // Guards the pending entries and the disposed flag.
    private readonly Lock _gate = new();
    private bool _disposed;

    // The folder's location, asked for once and never again.
    private readonly string _dataFolder;
    private readonly string _previousPath;
    private readonly TaskScheduler _scheduler;
    private readonly BurstWriting _burst;

    // UTF-8 without a preamble.
    private static readonly UTF8Encoding Encoding = new(false);

    // What isn't on the disk yet, in the order it was written.
    private readonly List<string> _pending = [];

    // The scheduler the writes off the caller's thread go to.
    public DesktopLogWriter(IAppDataFolder folder, TimeProvider clock, IDesktopPendingWriters? pendingWrites, TaskScheduler scheduler)
    {
        ArgumentNullException.ThrowIfNull(folder);
        ArgumentNullException.ThrowIfNull(clock);
        ArgumentNullException.ThrowIfNull(scheduler);

        _dataFolder = folder.Path;
        FullPath = Path.Combine(_dataFolder, Folder, FileName);
        _previousPath = Path.Combine(_dataFolder, Folder, PreviousFileName);
        _scheduler = scheduler;

        // The burst calls back into the off-thread write when its time comes.
        _burst = new(clock, WriteOffTheCallerAsync);

        // Signed up with the pending writers, so the entries are flushed
        // along with every other pending write.
        pendingWrites?.SignUp(this);
    }

    /// <summary>
    /// Where the entries go — set once and never again.
    /// </summary>
    public string FullPath { get; }

    /// <summary>
    /// Keeps an entry for the file. <paramref name="atOnce"/> writes every
    /// pending entry right away, off the caller's thread; otherwise the entry
    /// waits for the next burst.
    /// </summary>
    public void Write(string entry, bool atOnce)
    {
        if (!Keep(entry)) return;

        // The pending burst is cancelled, since this write takes every pending entry with it.
        if (atOnce) { _burst.Cancel(); WriteOffTheCallerAsync(); }
        else _burst.Ask();
    }

    /// <summary>
    /// Takes the entry into the file before the call returns — every pending
    /// entry, in order, with it.
    /// </summary>
    /// <remarks>
    /// Runs on the caller's thread.
    /// </remarks>
    public void WriteNow(string entry)
    {
        if (!Keep(entry)) return;

        _burst.Cancel();
        // Runs on the caller's thread and takes the static disk lock, so it waits for any write
        // already in progress.
        WritePending();
    }

    /// <inheritdoc />
    public async ValueTask FlushAsync(CancellationToken cancellationToken)
    {
        // The burst is cancelled and every pending entry written now.
        _burst.Cancel();

        await OffTheCaller.RunAsync(_scheduler, WritePending, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>Stops the file: what is pending is written, and writes from after it go nowhere.</summary>
    public void Dispose()
    {
        // Only the first Dispose flushes; entries kept after the flag is set are refused by Keep.
        lock (_gate)
        {
            if (_disposed) return;
            _disposed = true;
        }

        _burst.Stop();
        WritePending();
    }

    // Once disposed, nothing is kept for the file.
    private bool Keep(string entry)
    {
        lock (_gate)
        {
            if (_disposed) return false;
            _pending.Add(entry);
            return true;
        }
    }

    /// <summary>
    /// The task is left unobserved; WritePending swallows its own failures, so nothing surfaces.
    /// </summary>
    private Task WriteOffTheCallerAsync() => OffTheCaller.RunAsync(_scheduler, WritePending, CancellationToken.None);

    private void WritePending()
    {
        try
        {
            // One writer at a time looks at the file, moves it and appends.
            using (Disk.EnterScope())
            {
                string entries;
                lock (_gate)
                {
                    // A write whose entries were taken by an earlier one finds nothing and leaves
                    // the file alone.
                    if (_pending.Count == 0) return;

                    // Entries are taken from the list before the disk work, so a failed write
                    // loses them rather than retrying.
                    entries = string.Concat(_pending);
                    _pending.Clear();
                }

                // No data folder: the entries are dropped rather than
                // creating it.
                if (!Directory.Exists(_dataFolder))
                    return;

                Directory.CreateDirectory(Path.GetDirectoryName(FullPath)!);

                var file = new FileInfo(FullPath);
                // Over the limit before the write, so the entries start a
                // new file and the full one becomes the previous.
                if (file.Exists && file.Length > Limit)
                {
                    // The check runs before appending, so a file can end up past the limit by one
                    // batch; e.g. at 1,048,000 bytes a 2,000-byte batch is appended and the next
                    // write moves it.
                    File.Move(FullPath, _previousPath, overwrite: true);
                }

                File.AppendAllText(FullPath, entries, Encoding);
            }
        }
        catch (Exception caught) when (caught is not OutOfMemoryException)
        {
            // A log that can't be written is dropped; nothing else is told.
        }
    }
}
