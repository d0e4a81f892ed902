namespace Jalronor.Sdk.Desktop.Usage;

/// <summary>The desktop host's sharing of the use of the app; the host hands it in.</summary>
public interface IDesktopUsageSharing
{
    /// <summary>Whether the use of the app is shared.</summary>
    Task<bool> SharesAsync(CancellationToken cancellationToken);

    /// <summary>Keeps whether the use of the app is shared.</summary>
    Task ShareAsync(bool shares, CancellationToken cancellationToken);
}
