using Jalronor.Sdk.Desktop.Lifetime;

namespace Jalronor.Sdk.Desktop.Windows;

/// <summary>A window of the app as its scope holds it: closed through its own close guards.</summary>
public interface IDesktopWindow
{
    /// <summary>Asks the window to close, through its close guards.</summary>
    /// <returns>Whether the close was allowed.</returns>
    Task<bool> RequestCloseAsync(CancellationToken cancellationToken);

    /// <summary>Adds a guard the window asks before an ending; disposing the answer lifts it.</summary>
    IDisposable AddCloseGuard(Func<DesktopEnding, CancellationToken, Task<bool>> canClose);
}
