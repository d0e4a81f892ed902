using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>
/// Reports the update the app is offering to itself, as it goes, until nobody is listening any longer.
/// </summary>
/// <remarks>
/// While only the progress of a download moves, the stream reports it at a steady cadence rather than on every
/// reading the host makes.
/// </remarks>
public sealed record WatchDesktopUpdateOffer : IStreamQuery<DesktopUpdateOfferState>
{
    /// <summary>
    /// How long the stream waits before reporting a change that is only the download progress moving.
    /// </summary>
    public static readonly TimeSpan ProgressInterval = TimeSpan.FromMilliseconds(250);
}
