namespace Jalronor.Sdk.Desktop.Storage;

/// <summary>
/// A file of data that can hold a keeping of itself, waiting for the host to finish the last one.
/// </summary>
/// <remarks>
/// The host flushes these at shutting down, so a burst of keepings is one writing and not one lost
/// because the host was faster than its pause.
/// </remarks>
public interface IDesktopPendingWriter
{
    /// <summary>Writes the value kept, if a file was kept and was not written yet.</summary>
    ValueTask FlushAsync(CancellationToken cancellationToken);
}

/// <summary>
/// What registers files of data that hold a keeping of themselves, for the host to flush at shutting down.
/// </summary>
public interface IDesktopPendingWriters
{
    /// <summary>Registers a file of data, each one once, for its first keeping of a value.</summary>
    void SignUp(IDesktopPendingWriter writer);
}

/// <summary>
/// Registers what holds a keeping of itself, and flushes them.
/// </summary>
public interface IDesktopPendingWrites
{
    /// <summary>Writes what each file of data holds kept.</summary>
    ValueTask FlushAsync(CancellationToken cancellationToken);
}

/// <summary>The files of data that hold a keeping of themselves, each one once, in their singleton.</summary>
internal sealed class DesktopPendingWrites : IDesktopPendingWrites, IDesktopPendingWriters
{
    readonly Lock _gate = new();
    readonly List<IDesktopPendingWriter> _writers = [];

    public void SignUp(IDesktopPendingWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer);

        using (_gate.EnterScope())
        {
            // Each writer is kept once however often it signs up, so one flush writes it once.
            if (!_writers.Contains(writer))
            {
                _writers.Add(writer);
            }
        }
    }

    public async ValueTask FlushAsync(CancellationToken cancellationToken)
    {
        IDesktopPendingWriter[] writers;
        using (_gate.EnterScope())
        {
            // Copied under the lock so the flushes run outside it. A file that signs up meanwhile
            // waits for the next flush.
            writers = [.. _writers];
        }

        foreach (var writer in writers)
        {
            // One at a time, in the order of signing up. An exception from one ends the flush
            // before the writers after it.
            await writer.FlushAsync(cancellationToken).ConfigureAwait(false);
        }
    }
}
