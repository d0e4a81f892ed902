using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>
/// The guards a close, quit, relaunch or restart asks in turn, with those of the windows included; the end it was
/// made with runs once every guard allowed. One ending runs at a time. A guard that throws refuses, and is logged.
/// </summary>
/// <param name="end">What ends, once allowed.</param>
/// <param name="logger">Where a refusing failure is noted.</param>
public sealed class DesktopCloseGuards(Action end, ILogger logger)
{
    private readonly Action _end = end ?? throw new ArgumentNullException(nameof(end));
    private readonly ILogger _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    private readonly Lock _gate = new();
    private readonly List<Func<DesktopEnding, CancellationToken, Task<bool>>> _guards = [];
    private readonly List<DesktopCloseGuards> _included = [];
    private int _ending;

    /// <summary>Whether an allowed ending is under way.</summary>
    public bool Ending => Volatile.Read(ref _ending) == 1;

    /// <summary>Whether any guard, its own or an included one's, would be asked.</summary>
    public bool HasGuards
    {
        get
        {
            lock (_gate)
            {
                return _guards.Count > 0 || _included.Any(included => included.HasGuards);
            }
        }
    }

    /// <summary>Adds a guard; disposing the answer lifts it.</summary>
    public IDisposable AddCloseGuard(Func<CancellationToken, Task<bool>> canClose)
    {
        ArgumentNullException.ThrowIfNull(canClose);
        return AddCloseGuard((_, cancellationToken) => canClose(cancellationToken));
    }

    /// <summary>Adds a guard told which ending it is asked about; disposing the answer lifts it.</summary>
    public IDisposable AddCloseGuard(Func<DesktopEnding, CancellationToken, Task<bool>> canClose)
    {
        ArgumentNullException.ThrowIfNull(canClose);
        return Added(_guards, canClose);
    }

    /// <summary>Asks <paramref name="guards"/> too, those of a window, before each ending; disposing the answer stops it.</summary>
    public IDisposable Include(DesktopCloseGuards guards)
    {
        ArgumentNullException.ThrowIfNull(guards);
        return Added(_included, guards);
    }

    /// <summary>Asks the guards about a close, and closes once they allow it.</summary>
    public Task<bool> RequestCloseAsync(CancellationToken cancellationToken) =>
        RequestEndAsync(DesktopEnding.Close, () => Task.CompletedTask, cancellationToken);

    /// <summary>Asks the guards about a quit, and quits once they allow it, without waiting.</summary>
    public void Quit() => _ = QuitAsync();

    /// <summary>Asks the guards about <paramref name="ending"/>; once all allow it, runs <paramref name="end"/>, then the end this was made with.</summary>
    /// <returns>Whether the ending was allowed; false too while another is under way.</returns>
    public async Task<bool> RequestEndAsync(DesktopEnding ending, Func<Task> end, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(end);
        if (Ending || !await AllowAsync(ending, cancellationToken).ConfigureAwait(false)
            || Interlocked.Exchange(ref _ending, 1) == 1)
        {
            return false;
        }

        try
        {
            await end().ConfigureAwait(false);
            _end();
        }
        finally
        {
            Volatile.Write(ref _ending, 0);
        }

        return true;
    }

    private async Task QuitAsync()
    {
        try
        {
            await RequestEndAsync(DesktopEnding.Quit, () => Task.CompletedTask, CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception failure)
        {
            _logger.LogError(failure, "The app could not quit.");
        }
    }

    private async Task<bool> AllowAsync(DesktopEnding ending, CancellationToken cancellationToken)
    {
        Func<DesktopEnding, CancellationToken, Task<bool>>[] guards;
        DesktopCloseGuards[] included;
        lock (_gate)
        {
            guards = [.. _guards];
            included = [.. _included];
        }

        foreach (var guard in guards)
        {
            try
            {
                if (!await guard(ending, cancellationToken).ConfigureAwait(false))
                {
                    return false;
                }
            }
            catch (Exception failure) when (failure is not OperationCanceledException)
            {
                _logger.LogWarning(failure, "A close guard failed when asked about {Ending}, which refuses it.", ending);
                return false;
            }
        }

        foreach (var window in included)
        {
            if (!await window.AllowAsync(ending, cancellationToken).ConfigureAwait(false))
            {
                return false;
            }
        }

        return true;
    }

    private IDisposable Added<T>(List<T> list, T item)
    {
        lock (_gate)
        {
            list.Add(item);
        }

        return new Lifted(() =>
        {
            lock (_gate)
            {
                list.Remove(item);
            }
        });
    }

    /// <summary>Runs its action on the first disposal.</summary>
    private sealed class Lifted(Action lift) : IDisposable
    {
        private Action? _lift = lift;

        public void Dispose() => Interlocked.Exchange(ref _lift, null)?.Invoke();
    }
}
