namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>
/// Reads the updates' <see cref="DesktopUpdatesOptions"/> as they are used, so that each
/// one reads them the same way.
/// </summary>
internal static class DesktopUpdatesOptionsExtensions
{
    /// <summary>
    /// The updates' <see cref="DesktopUpdatesOptions.Feed"/>, as an address ending in a
    /// slash, since the manifests and the policy are named relatively against it;
    /// <c>null</c> when no address is configured or the one configured is not absolute.
    /// </summary>
    public static Uri? FeedAddress(this DesktopUpdatesOptions options)
    {
        var feed = options.Feed;
        if (feed is null || !feed.IsAbsoluteUri)
        {
            return null;
        }
        return feed.AbsoluteUri.EndsWith('/') ? feed : new Uri(feed.AbsoluteUri + "/");
    }
}
