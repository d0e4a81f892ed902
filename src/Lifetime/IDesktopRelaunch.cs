namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>Opening the app again, where its host can.</summary>
public interface IDesktopRelaunch
{
    /// <summary>Whether a relaunch can be asked now.</summary>
    bool CanRelaunch { get; }

    /// <summary>Asks the app to open again, through its close guards, then to close.</summary>
    /// <returns>Whether the relaunch was allowed.</returns>
    Task<bool> RequestRelaunchAsync(CancellationToken cancellationToken);
}
