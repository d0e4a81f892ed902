namespace Jalronor.Sdk.Desktop.Storage;

/// <summary>
/// Writes once, some time after the writes asked for around it rather than on every one of them.
/// </summary>
/// <remarks>
/// The first asking starts a timer, and every further asking while it runs is taken up by it. When the interval
/// runs out the writing goes ahead once, with the whole of the state at that moment rather than the sum of what
/// the burst had in it, so nothing of the burst is lost.
/// </remarks>
internal sealed class BurstWriting
{
    /// <summary>
    /// How long after the first writing asked for this goes ahead: long enough for a burst of further writings to
    /// fall inside it.
    /// </summary>
    public static TimeSpan Interval { get; } = TimeSpan.FromMilliseconds(500);

    private readonly Lock _gate = new();
    private readonly TimeProvider _clock;
    private readonly Func<Task> _write;
    private ITimer? _timer;
    private bool _stopped;

    /// <summary>
    /// <paramref name="write"/> is what writes once the interval has run out.
    /// </summary>
    public BurstWriting(TimeProvider clock, Func<Task> write)
    {
        _clock = clock;
        _write = write;
    }

    /// <summary>
    /// Asks for a writing after the interval, unless one is already waiting, which then covers this asking too.
    /// Once stopped, nothing is asked for any longer.
    /// </summary>
    public void Ask()
    {
        lock (_gate)
        {
            // A waiting timer already covers this asking, because the write reads the whole state
            // when it runs.
            if (_stopped || _timer is not null)
            {
                return;
            }

            // The timer fires once, since the period is infinite. The static callback receives the
            // instance as its state, so nothing else is captured.
            _timer = _clock.CreateTimer(static state => ((BurstWriting)state!).Run(), this, Interval, Timeout.InfiniteTimeSpan);
        }
    }

    /// <summary>
    /// Abandons a writing that has been asked for but not yet started. A writing that has started goes on.
    /// </summary>
    public void Cancel()
    {
        lock (_gate)
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    /// <summary>
    /// Gives up on the whole of the thing: what has been asked for is not written, and no later asking is taken
    /// up either.
    /// </summary>
    public void Stop()
    {
        lock (_gate)
        {
            _stopped = true;

            _timer?.Dispose();
            _timer = null;
        }
    }

    private void Run()
    {
        lock (_gate)
        {
            // A Cancel or Stop that won the gate has cleared the timer, and then the abandoned
            // write must not go ahead.
            if (_timer is null)
            {
                // Abandoned while whatever fired it waited for the gate, which it found taken.
                return;
            }

            // The timer is cleared before writing, so an Ask made during the write starts a fresh
            // timer. The state changed after the write began still gets written.
            _timer.Dispose();
            _timer = null;
        }

        // The write runs outside the gate, so a long write never holds up Ask, Cancel or Stop.
        _write();
    }
}
