namespace Jalronor.Sdk.Desktop.Watching;

using System.Runtime.CompilerServices;
using System.Threading.Channels;

/// <summary>
/// Turns a push surface into a value stream a component awaits. The surface is a subscribe/unsubscribe pair for
/// a <c>System.Action&lt;T&gt;</c> handler, together with a read of the current value. The watcher never holds
/// up the changers: whatever arrives meanwhile piles up in an unbounded channel. The watcher drains that channel
/// in one go when it next asks.
/// </summary>
internal static class ChangesOf
{
    /// <summary>
    /// Hands out the value <paramref name="current"/> reads first. After that, each time
    /// <paramref name="subscribe"/>'s event has been raised, the stream hands out the latest payload, but only
    /// when it differs from the value last handed out. Dropping the stream calls <paramref name="unsubscribe"/>
    /// with the same handler.
    /// </summary>
    /// <typeparam name="T">The type of the value the event carries and the read returns.</typeparam>
    /// <param name="subscribe">Subscribes a handler to the publishing surface's event.</param>
    /// <param name="unsubscribe">Drops the handler again.</param>
    /// <param name="current">Reads the value at the start of the stream.</param>
    /// <param name="cancellationToken">Stops the stream.</param>
    /// <returns>The stream of those values.</returns>
    public static IAsyncEnumerable<T> WatchAsync<T>(
        Action<Action<T>> subscribe,
        Action<Action<T>> unsubscribe,
        Func<CancellationToken, ValueTask<T>> current,
        CancellationToken cancellationToken) => WatchAsync(subscribe, unsubscribe, current, null, cancellationToken);

    /// <summary>
    /// The same, but for a boundary whose event does not carry the value in force. Each time
    /// <paramref name="subscribe"/>'s event has been raised, <paramref name="inForce"/> runs. The value it
    /// returns is handed out when it differs from the value last handed out.
    /// </summary>
    /// <typeparam name="T">The type <paramref name="inForce"/> returns.</typeparam>
    /// <param name="subscribe">Subscribes a handler to the publishing surface's event.</param>
    /// <param name="unsubscribe">Drops the handler again.</param>
    /// <param name="current">Reads the value at the start of the stream.</param>
    /// <param name="inForce">Reads back the value which is in force at the boundary.</param>
    /// <param name="cancellationToken">Stops the stream.</param>
    /// <returns>The stream of those values.</returns>
    public static IAsyncEnumerable<T> WatchInForceAsync<T>(
        Action<Action<T>> subscribe,
        Action<Action<T>> unsubscribe,
        Func<CancellationToken, ValueTask<T>> current,
        Func<T> inForce,
        CancellationToken cancellationToken) => WatchAsync(subscribe, unsubscribe, current, inForce, cancellationToken);

    /// <summary>The stream behind both public entries.</summary>
    /// <param name="subscribe">Subscribes a handler to the publishing surface's event.</param>
    /// <param name="unsubscribe">Drops the handler again.</param>
    /// <param name="current">Reads the value at the start of the stream.</param>
    /// <param name="inForce">
    /// Reads back the value which is in force at the boundary. That value is handed out instead of the event's
    /// payload. Pass <see langword="null"/> to hand out the payload.
    /// </param>
    /// <param name="cancellationToken">Stops the stream.</param>
    private static async IAsyncEnumerable<T> WatchAsync<T>(
        Action<Action<T>> subscribe,
        Action<Action<T>> unsubscribe,
        Func<CancellationToken, ValueTask<T>> current,
        Func<T>? inForce,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Unbounded, so TryWrite in the handler never blocks or fails and a changer never waits on
        // the watcher. SingleReader holds because only this loop reads the channel.
        var changes = Channel.CreateUnbounded<T>(new UnboundedChannelOptions { SingleReader = true });
        void OnChange(T value) => changes.Writer.TryWrite(value);
        T value;
        // Subscribing before reading the current value means a change raised during that read is
        // queued, not lost. If it equals the value read, the equality check below drops it.
        subscribe(OnChange);

        try
        {
            value = await current(cancellationToken).ConfigureAwait(false);
            yield return value;

            // The writer is never completed, so this loop ends only through cancellation (an
            // OperationCanceledException) or the consumer dropping the enumerator.
            while (await changes.Reader.WaitToReadAsync(cancellationToken).ConfigureAwait(false))
            {
                T settled = value;

                // Drains everything queued since the last wake and keeps only the last payload.
                // Events carrying 1, 2 and 3 result in one comparison against 3.
                while (changes.Reader.TryRead(out var published))
                {
                    settled = published;
                }

                if (inForce != null)
                {
                    // The read-back replaces the drained payloads, but the drain above is still
                    // needed to empty the channel.
                    settled = inForce();
                }

                // Only a value different from the last one handed out is yielded. A change from 1
                // to 2 and back to 1 between wakes yields nothing.
                if (EqualityComparer<T>.Default.Equals(settled, value))
                {
                    continue;
                }

                value = settled;
                yield return value;
            }
        }
        finally
        {
            // Runs on cancellation, on an exception from a read, and when the consumer stops
            // enumerating early. Each of these detaches the handler from the surface.
            unsubscribe(OnChange);
        }
    }
}
