namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>Ending the app only once every close guard allowed it.</summary>
public interface IDesktopGuardedEnd
{
    /// <summary>Asks the guards about <paramref name="ending"/>; once all allow it, runs <paramref name="end"/>, then ends the app.</summary>
    /// <returns>Whether the ending was allowed.</returns>
    Task<bool> RequestEndAsync(DesktopEnding ending, Func<Task> end, CancellationToken cancellationToken);

    /// <summary>Adds a guard asked before any ending; disposing the answer lifts it.</summary>
    IDisposable AddCloseGuard(Func<CancellationToken, Task<bool>> canClose);

    /// <summary>Adds a guard asked before any ending, told which; disposing the answer lifts it.</summary>
    IDisposable AddCloseGuard(Func<DesktopEnding, CancellationToken, Task<bool>> canClose);
}
