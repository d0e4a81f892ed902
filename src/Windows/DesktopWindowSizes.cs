using System.Text.Json;
using Jalronor.Sdk.Desktop.Lifecycle;
using Jalronor.Sdk.Desktop.Machine;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Windows;

/// <summary>
/// The sizes the windows of this machine last left off at and a window of the
/// same kind takes up again.
/// </summary>
/// <remarks>
/// <para>
/// They live in <c>window-sizes.json</c> in the app data folder (<see
/// cref="IAppDataFolder"/>): one size for the welcome window, one for a
/// workbench window. A file that cannot be read is logged and recalls none,
/// and a size that is not finite or not positive is left out of it.
/// </para>
/// <para>
/// A change of a window's bounds is kept for the kind the window was last
/// shown as and written off the caller (see <see cref="OffTheCaller"/>); a
/// later change takes over from one not yet written, and a write the disk
/// refuses is logged. A window shown again as the other kind is resized to
/// the size that kind was left off at.
/// </para>
/// </remarks>
public sealed partial class DesktopWindowSizes : IDisposable
{
    public const string FileName = "window-sizes.json";

    /// <summary>
    /// Web defaults read and write the properties in camel case, so the file's names are "welcome"
    /// and "workbench".
    /// </summary>
    private static readonly JsonSerializerOptions Format = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
    };

    private readonly IDesktopWindows _windows;
    private readonly string _path;
    private readonly ILogger<DesktopWindowSizes> _log;
    private readonly TaskScheduler _scheduler;
    /// <summary>
    /// Read once, on first need, so building this touches no disk; every later recall and write
    /// starts from what it read.
    /// </summary>
    private readonly Lazy<IReadOnlyDictionary<DesktopWindowKind, DesktopWindowBounds>> _read;
    private readonly Lock _gate = new();
    /// <summary>
    /// The kind each window was last shown as; a change of bounds for a window never shown here is
    /// dropped.
    /// </summary>
    private readonly Dictionary<DesktopWindowId, DesktopWindowKind> _shown = [];
    /// <summary>
    /// Sizes kept since the file was read; they win over the read ones.
    /// </summary>
    private readonly Dictionary<DesktopWindowKind, DesktopWindowBounds> _left = [];
    private readonly Lock _file = new();
    private bool _toWrite;
    private bool _writing;
    /// <summary>
    /// Counts changes told; a write carries the count it stands for, and _written holds the highest
    /// count on disk.
    /// </summary>
    private long _told;
    private long _written;

    /// <summary>
    /// Keeps the sizes the windows left off at once again and writes one that
    /// comes later at the file they are kept in.
    /// </summary>
    public DesktopWindowSizes(
        IDesktopWindows windows,
        IAppDataFolder folder,
        ILogger<DesktopWindowSizes> log)
        : this(windows, folder, log, TaskScheduler.Default)
    {
    }

    internal DesktopWindowSizes(
        IDesktopWindows windows,
        IAppDataFolder folder,
        ILogger<DesktopWindowSizes> log,
        TaskScheduler scheduler)
    {
        ArgumentNullException.ThrowIfNull(windows);
        ArgumentNullException.ThrowIfNull(folder);
        ArgumentNullException.ThrowIfNull(log);

        _windows = windows;
        _path = Path.Combine(folder.Path, FileName);
        _log = log;
        _scheduler = scheduler;
        _read = new Lazy<IReadOnlyDictionary<DesktopWindowKind, DesktopWindowBounds>>(Read);
        // Subscribed last, once the fields a change needs are set.
        _windows.BoundsChanged += Kept;
    }

    /// <summary>
    /// The kind of window the route names: the workbench one; the welcome
    /// window when there is none.
    /// </summary>
    public static DesktopWindowKind KindOf(string route)
    {
        ArgumentNullException.ThrowIfNull(route);
        // Only the path counts, without query or fragment: "/", "" and "/?x=1" are the welcome
        // window, "/project/3" a workbench one.
        return route.Split(['?', '#'])[0].Trim('/').Length == 0
            ? DesktopWindowKind.Welcome
            : DesktopWindowKind.Workbench;
    }

    /// <summary>
    /// The size a window of this kind comes back the size it was left off at,
    /// or nothing when none has been kept.
    /// </summary>
    public DesktopWindowBounds? Recall(string route)
        => KeptFor(KindOf(route));

    /// <summary>
    /// Notes whether the window is shown again the other kind at hand turns
    /// this one into: it is given the size that kind was left off at then.
    /// </summary>
    public void Shows(DesktopWindowId window, string route)
    {
        var kind = KindOf(route);
        var changed = false;

        lock (_gate)
        {
            // A window seen for the first time is not changed, so it keeps the size it was opened
            // with.
            changed = _shown.TryGetValue(window, out var shown) && shown != kind;
            _shown[window] = kind;
        }

        // The resize happens outside the gate, so a bounds change it raises can take the gate
        // again.
        if (changed && KeptFor(kind) is { } bounds)
        {
            _windows.Resize(window, bounds.Width, bounds.Height);
        }
    }

    /// <summary>
    /// Stops following the windows and writes a size still waiting to be
    /// written.
    /// </summary>
    public void Dispose()
    {
        _windows.BoundsChanged -= Kept;

        // Written on the calling thread, so the last change reaches the file before disposing
        // returns, even one the writer has taken but not yet written.
        lock (_gate)
        {
            _toWrite |= _told > Interlocked.Read(ref _written);
        }

        if (Pending() is { } pending)
        {
            WriteOnce(pending.Kept, pending.Version);
        }
    }

    /// <summary>
    /// Position must be finite too; width and height must also be above zero.
    /// </summary>
    private static bool Holds(DesktopWindowBounds bounds) => double.IsFinite(bounds.X)
        && double.IsFinite(bounds.Y)
        && double.IsFinite(bounds.Width)
        && double.IsFinite(bounds.Height)
        && bounds.Width > 0
        && bounds.Height > 0;

    private DesktopWindowBounds? KeptFor(DesktopWindowKind kind)
    {
        lock (_gate)
        {
            if (_left.TryGetValue(kind, out var bounds))
            {
                return bounds;
            }
        }

        // Read outside the gate so the first file read never holds it.
        return _read.Value.TryGetValue(kind, out var kept) ? kept : null;
    }

    private void Kept(DesktopWindowId window, DesktopWindowBounds bounds)
    {
        lock (_gate)
        {
            if (!_shown.TryGetValue(window, out var kind))
            {
                return;
            }

            _left[kind] = bounds;
            _toWrite = true;
            _told++;

            // A writer already running will see _toWrite and pick this change up, so only one
            // writer runs at a time.
            if (_writing)
            {
                return;
            }

            _writing = true;
        }

        _ = OffTheCaller.RunAsync(_scheduler, WriteWhileTold, CancellationToken.None);
    }

    private void WriteWhileTold()
    {
        while (true)
        {
            if (Pending() is { } pending)
            {
                WriteOnce(pending.Kept, pending.Version);

                continue;
            }

            // Checked again under the gate: a change that came in after Pending took its copy
            // keeps the loop going instead of being lost when _writing clears.
            lock (_gate)
            {
                if (_toWrite)
                {
                    continue;
                }

                _writing = false;

                break;
            }
        }
    }

    /// <summary>
    /// The sizes to write, the read ones with those kept since, and the count
    /// of changes they stand for; nothing when none is waiting.
    /// </summary>
    private (Dictionary<DesktopWindowKind, DesktopWindowBounds> Kept, long Version)? Pending()
    {
        // Taken before the gate, as the first read can touch the disk.
        var read = _read.Value;
        lock (_gate)
        {
            if (!_toWrite)
            {
                return null;
            }

            // Cleared with the copy in one step, so a change made after it sets the flag again and
            // is written later.
            _toWrite = false;

            var kept = new Dictionary<DesktopWindowKind, DesktopWindowBounds>(read);
            foreach (var (kind, bounds) in _left)
            {
                kept[kind] = bounds;
            }

            return (kept, _told);
        }
    }

    private void WriteOnce(Dictionary<DesktopWindowKind, DesktopWindowBounds> kept, long version)
    {
        lock (_file)
        {
            // A write carrying an older count than one already on disk is skipped, so the writer
            // and Dispose racing never leave older sizes last.
            if (version <= _written)
            {
                return;
            }

            Write(kept);

            // Set even when Write logged a failure, so a refused write is not retried until a
            // later change.
            _written = version;
        }
    }

    private Dictionary<DesktopWindowKind, DesktopWindowBounds> Read()
    {
        try
        {
            if (!File.Exists(_path))
            {
                // No file yet is the same as no sizes kept, and is not logged.
                return [];
            }

            var record = JsonSerializer.Deserialize<SizesRecord>(
                File.ReadAllText(_path),
                Format);
            var kept = new Dictionary<DesktopWindowKind, DesktopWindowBounds>();
            if (record?.Welcome is DesktopWindowBounds welcome && Holds(welcome))
            {
                kept[DesktopWindowKind.Welcome] = welcome;
            }

            if (record?.Workbench is DesktopWindowBounds workbench && Holds(workbench))
            {
                kept[DesktopWindowKind.Workbench] = workbench;
            }

            return kept;
        }
        catch (Exception exception)
            when (exception is JsonException or IOException or UnauthorizedAccessException or NotSupportedException)
        {
            LogUnread(_path, exception);

            return [];
        }
    }

    private void Write(Dictionary<DesktopWindowKind, DesktopWindowBounds> kept)
    {
        try
        {
            var record = new SizesRecord
            {
                Welcome = kept.TryGetValue(DesktopWindowKind.Welcome, out var welcome)
                    ? welcome
                    : null,
                Workbench = kept.TryGetValue(DesktopWindowKind.Workbench, out var workbench)
                    ? workbench
                    : null,
            };
            // Written beside the file and moved over it, so a reader never finds a half-written
            // file.
            var temporary = _path + ".tmp";
            File.WriteAllText(temporary, JsonSerializer.Serialize(record, Format));
            File.Move(temporary, _path, overwrite: true);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            LogUnwritten(_path, exception);
        }
    }

    [LoggerMessage(Level = LogLevel.Warning,
        Message = "The sizes of the windows kept in {Path} could not be read, and none is recalled.")]
    private partial void LogUnread(string path, Exception exception);

    [LoggerMessage(Level = LogLevel.Warning,
        Message = "The sizes of the windows could not be written to {Path}.")]
    private partial void LogUnwritten(string path, Exception exception);

    /// <summary>
    /// The shape of the file.
    /// </summary>
    private sealed record SizesRecord
    {
        public DesktopWindowBounds? Welcome { get; init; }

        public DesktopWindowBounds? Workbench { get; init; }
    }
}
