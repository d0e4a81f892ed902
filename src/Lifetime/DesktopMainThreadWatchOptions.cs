namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>How the main thread of the app is watched.</summary>
public sealed class DesktopMainThreadWatchOptions
{
    /// <summary>How often the main thread is asked to answer.</summary>
    public TimeSpan Interval { get; set; } = TimeSpan.FromSeconds(1);

    /// <summary>How long the main thread may take to answer before it is reported as not answering.</summary>
    public TimeSpan Threshold { get; set; } = TimeSpan.FromSeconds(5);
}
