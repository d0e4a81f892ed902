using System.Runtime.CompilerServices;
using System.Threading.Channels;
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>
/// Reports the offer of an update from the point it is subscribed to, and then whenever it moves.
/// </summary>
/// <remarks>
/// The stream listens to the offer changing and to checks run on demand. A change that is only the download
/// progress moving is reported after <see cref="WatchDesktopUpdateOffer.ProgressInterval"/>, and a check on demand
/// is reported even when the offer stayed the same, as long as it moved the time of the last check.
/// </remarks>
internal sealed class WatchDesktopUpdateOfferHandler(DesktopUpdateOffer offer, TimeProvider time)
    : IStreamQueryHandler<WatchDesktopUpdateOffer, DesktopUpdateOfferState>
{
    public IAsyncEnumerable<DesktopUpdateOfferState> Handle(
        WatchDesktopUpdateOffer query,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        return WatchAsync(cancellationToken);
    }

    /// <summary>
    /// Whether the change from one offer to the next is only the progress of a running download moving.
    /// </summary>
    private static bool OnlyProgressed(OfferedDesktopUpdate? last, OfferedDesktopUpdate? next) =>
        last is { Downloading: true } && next is { Downloading: true } && last.Progress != next.Progress
            && last == next with { Progress = last.Progress };

    private async IAsyncEnumerable<DesktopUpdateOfferState> WatchAsync(
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Bounded to one, dropped on the way in while full: they are all saying the same, that the offer has
        // moved, and one of them is reason enough to read it.
        var changed = Channel.CreateBounded<bool>(
            new BoundedChannelOptions(1) { FullMode = BoundedChannelFullMode.DropWrite, SingleReader = true });

        // The events may be raised on other threads, so this count is only touched through
        // Interlocked.
        var askedChecks = 0;
        void OfferChanged() => changed.Writer.TryWrite(true);
        void Asked()
        {
            Interlocked.Increment(ref askedChecks);
            changed.Writer.TryWrite(true);
        }

        // Subscribing comes before the first read, so a change made in between still signals the
        // loop rather than being missed.
        offer.Changed += OfferChanged;
        offer.CheckedOnDemand += Asked;
        try
        {
            var lastOne = Now();
            yield return lastOne;

            while (await changed.Reader.WaitToReadAsync(cancellationToken).ConfigureAwait(false))
            {
                changed.Reader.TryRead(out _);
                // Taking the count and zeroing it together means a check that arrives later raises
                // its own signal and is not swallowed here.
                var fromOutside = Interlocked.Exchange(ref askedChecks, 0) > 0;
                var found = Now();

                if (!fromOutside && OnlyProgressed(lastOne.Offered, found.Offered))
                {
                    // Only the progress moved: wait out the interval and read the offer afresh.
                    await Task.Delay(WatchDesktopUpdateOffer.ProgressInterval, time, cancellationToken).ConfigureAwait(false);
                    // This drops any signal raised during the delay, because the read below
                    // already sees what that signal was about.
                    changed.Reader.TryRead(out _);
                    fromOutside = Interlocked.Exchange(ref askedChecks, 0) > 0;
                    found = Now();
                }

                // A check on demand that leaves the offer unchanged is still reported when it
                // moved LastChecked. Otherwise an equal offer is skipped.
                if (found.Offered == lastOne.Offered
                    && (!fromOutside || found.LastChecked == lastOne.LastChecked))
                {
                    // Nothing changed that is worth a report.
                    continue;
                }

                lastOne = found;
                yield return found;
            }
        }
        finally
        {
            // Unsubscribing here also runs when the listener stops early or cancels, so the offer
            // holds no handlers for a finished stream.
            offer.Changed -= OfferChanged;
            offer.CheckedOnDemand -= Asked;
        }
    }

    private DesktopUpdateOfferState Now() => new()
    {
        CurrentVersion = offer.CurrentVersion,
        Offered = offer.Offered,
        LastChecked = offer.LastChecked,
    };
}
