using System.IO;
using System.Text;

using Jalronor.Sdk.Desktop.Files;

namespace Jalronor.Sdk.Desktop.Machine;

// Asks the disk.
//
// The work goes off the caller's thread so a slow disk never keeps a
// frame waiting. What the OS refuses is never handed onward raw: it comes
// back as a refusal — not found, denied or unavailable.

/// <summary>Machine files, on disk, well away from the UI thread.</summary>
public sealed class SystemMachineFiles : IMachineFiles
{
    /// <summary>
    /// Every read runs on this scheduler; the public constructor picks the default pool so the work
    /// never runs inline on the caller's thread.
    /// </summary>
    private readonly TaskScheduler _scheduler;

    /// <summary>
    /// Asks the disk on another thread — so a slow disk never
    /// keeps a frame waiting.
    /// </summary>
    public SystemMachineFiles() : this(TaskScheduler.Default) { }

    /// <summary>
    /// Lets another scheduler stand in for the pool, so the reads can be run in a chosen place.
    /// </summary>
    internal SystemMachineFiles(TaskScheduler scheduler) => _scheduler = scheduler;

    /// <inheritdoc />
    public Task<MachineFileReading<byte[]>> ReadBytesAsync(string path, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        // The token goes both to the read and to the hand-off, so a cancel stops either the wait
        // or the read itself.
        return ReadAsync(path, () => File.ReadAllBytesAsync(path, cancellationToken), cancellationToken);
    }

    /// <inheritdoc />
    public Task<MachineFileReading<string>> ReadTextAsync(string path, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        return ReadAsync(path,
            () => File.ReadAllTextAsync(path, Encoding.UTF8, cancellationToken),
            cancellationToken);
    }

    /// <inheritdoc />
    public Task<MachineFileReading<MachineFileStream>> OpenReadAsync(string path, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        return ReadAsync(path, () =>
        {
            // A folder lies where the path points: a refusal, like any other.
            if (Directory.Exists(path)) throw new FileNotFoundException("A folder lies at the path.", path);
            // Sharing read, write and delete lets the app open a file another process is still
            // writing or may remove; the 81920-byte buffer with sequential scan suits one pass
            // from start to end.
            var file = new FileStream(
                path,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read | FileShare.Write | FileShare.Delete,
                bufferSize: 81920,
                FileOptions.Asynchronous | FileOptions.SequentialScan);
            // If taking the length or the write time fails, the stream would leak; the catch
            // disposes it before the refusal is worked out.
            try
            {
                return Task.FromResult(new MachineFileStream
                {
                    Content = file,
                    Length = file.Length,
                    LastModified = new(File.GetLastWriteTimeUtc(path), TimeSpan.Zero),
                });
            }
            catch { file.Dispose(); throw; }
        }, cancellationToken);
    }

    /// <inheritdoc />
    public Task<MachineFileReading<MachineFileInfo>> InfoAsync(string path, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        return ReadAsync(path, () =>
        {
            var info = new FileInfo(path);
            // FileInfo reports false for a folder too, so a folder at the path comes back as not
            // found, like in OpenReadAsync.
            if (!info.Exists) throw new FileNotFoundException("No file lies at the path.", path);
            return Task.FromResult(new MachineFileInfo
            {
                Length = info.Length,
                LastModified = new(info.LastWriteTimeUtc, TimeSpan.Zero),
            });
        }, cancellationToken);
    }

    // Runs the read on the scheduler and turns what the OS refuses into
    // a refusal.
    private async Task<MachineFileReading<T>> ReadAsync<T>(
        string path,
        Func<Task<T>> read,
        CancellationToken cancellationToken) where T : class
    {
        // A token cancelled before the call throws at once, ahead of any refusal mapping;
        // cancellation is never turned into a refusal.
        cancellationToken.ThrowIfCancellationRequested();

        // Exceptions outside the three filters below, cancellation among them, pass to the caller
        // unchanged. The filters are tried in order, so not-found wins before denied or
        // unavailable.
        try { return MachineFileReading<T>.Read(await OffTheCaller.RunAsync(_scheduler, read, cancellationToken).ConfigureAwait(false)); }
        catch (Exception caught) when (caught is FileNotFoundException or DirectoryNotFoundException)
        {
            // Not there.
            return MachineFileReading<T>.Refused(MachineFileRefusal.NotFound);
        }
        catch (UnauthorizedAccessException) when (!Directory.Exists(path))
        {
            // On disk but a right short. A folder at the path also trips
            // UnauthorizedAccessException; that one isn't a denial.
            return MachineFileReading<T>.Refused(MachineFileRefusal.Denied);
        }
        catch (Exception caught) when (caught is IOException or UnauthorizedAccessException or NotSupportedException)
        {
            // The disk couldn't give it over — busy, or away behind an
            // unreachable share.
            return MachineFileReading<T>.Refused(MachineFileRefusal.Unavailable);
        }
    }
}
