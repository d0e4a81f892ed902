namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>Where the updates of the app come from.</summary>
public interface IDesktopUpdates
{
    /// <summary>The newest update published, or none.</summary>
    Task<DesktopUpdate?> CheckAsync(CancellationToken cancellationToken);

    /// <summary>Gets the update and installs it, asking <paramref name="mayRestart"/> before restarting into it.</summary>
    Task ApplyAsync(DesktopUpdate update, IProgress<int>? progress, Func<CancellationToken, Task<bool>> mayRestart, CancellationToken cancellationToken);
}
