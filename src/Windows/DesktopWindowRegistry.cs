using Jalronor.Sdk.Desktop.Lifetime;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Windows;

/*
 * The SDK's own answer to which windows are open; implementation-private.
 *
 * Each entry is counted against the application's close guards, and when the last registered window goes, the registry says so.
 */
public sealed class DesktopWindowRegistry : IDesktopWindows
{
    private readonly DesktopCloseGuards _app;
    private readonly Func<string, CancellationToken, Task<DesktopWindowId>> _open;
    private readonly Action _lastClosed;
    private readonly ILogger _logger;
    private int _last;
    private readonly Lock _gate = new();
    private readonly List<RegisteredDesktopWindow> _windows = [];
    private readonly Queue<DesktopWindowId> _reserved = new();

    public DesktopWindowRegistry(
        DesktopCloseGuards app,
        Func<string, CancellationToken, Task<DesktopWindowId>> open,
        Action lastClosed,
        ILogger logger)
    {
        ArgumentNullException.ThrowIfNull(app);
        ArgumentNullException.ThrowIfNull(open);
        ArgumentNullException.ThrowIfNull(lastClosed);
        ArgumentNullException.ThrowIfNull(logger);

        _app = app;
        _open = open;
        _lastClosed = lastClosed;
        _logger = logger;
    }

    public event Action? Changed;
    public event Action<DesktopWindowId, DesktopWindowBounds>? BoundsChanged;

    public IReadOnlyList<DesktopWindowId> Open
    {
        get
        {
            lock (_gate)
            {
                return [.. _windows.Select(static window => window.Id)];
            }
        }
    }

    public Task<DesktopWindowId> OpenAsync(string route, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(route);

        cancellationToken.ThrowIfCancellationRequested();

        return _open(route, cancellationToken);
    }

    public bool Activate(DesktopWindowId window)
    {
        var found = Find(window);

        if (found is null)
        {
            return false;
        }

        found.Activate();

        return true;
    }

    public void SetTitle(DesktopWindowId window, string title)
    {
        ArgumentNullException.ThrowIfNull(title);

        Find(window)?.SetTitle(title);
    }

    public void Resize(DesktopWindowId window, double width, double height) =>
        Find(window)?.Resize(width, height);

    // Registers a window with close guards of its own, which close just that window. Windows that share a set of guards register through `Add(DesktopCloseGuards, ...)`.
    public RegisteredDesktopWindow Add(DesktopWindowControl control)
    {
        ArgumentNullException.ThrowIfNull(control);

        RegisteredDesktopWindow? window = null;

        // The lambda reads window when it runs, not when it is created, so the guards can be built
        // before the window they close exists; before assignment the call does nothing.
        var guards = new DesktopCloseGuards(() => window?.Close(), _logger);

        window = Add(guards, control);

        return window;
    }

    public RegisteredDesktopWindow Add(DesktopCloseGuards guards, DesktopWindowControl control)
    {
        ArgumentNullException.ThrowIfNull(guards);
        ArgumentNullException.ThrowIfNull(control);

        RegisteredDesktopWindow window;

        lock (_gate)
        {
            // Reserved numbers are taken before fresh ones, so a window opened after Reserve gets
            // the number that was promised to it.
            var id = _reserved.TryDequeue(out var reserved) ? reserved : Next();

            // The window is built and listed under the lock, so a concurrent Reserve or Add can
            // never see or take the same number.
            window = new RegisteredDesktopWindow(this, id, guards, control, _app.Include(guards));

            _windows.Add(window);
        }

        // Listeners are notified outside the lock, so a handler that calls back into the registry
        // cannot deadlock on the gate.
        Changed?.Invoke();

        return window;
    }

    /*
     * Reserves an identity for a window about to open: the next registration takes reserved identities first, in the order they were reserved, and a number once handed out is never handed out again.
     */
    public DesktopWindowId Reserve()
    {
        lock (_gate)
        {
            var id = Next();

            _reserved.Enqueue(id);

            return id;
        }
    }

    /*
     * Records a window's bounds as the shell laid it out, and tells listeners only when they actually changed.
     */
    public void Move(DesktopWindowId window, DesktopWindowBounds bounds)
    {
        // Bounds that are not finite or not positive cannot be clamped or compared, so the reading is refused rather than stored or relayed.
        if (!IsAWindowsOne(bounds) || Find(window) is not { } found || !found.Moved(bounds))
        {
            return;
        }

        BoundsChanged?.Invoke(window, bounds);
    }

    internal void Remove(RegisteredDesktopWindow window)
    {
        var last = false;

        lock (_gate)
        {
            // A window removed twice, or never added, returns here, so Changed and the last-closed
            // callback fire at most once per removal.
            if (!_windows.Remove(window))
            {
                return;
            }

            // The count is read under the same lock as the removal, so only the removal that
            // empties the list reports the last window closed.
            last = _windows.Count is 0;
        }

        Changed?.Invoke();

        if (last)
        {
            _lastClosed();
        }
    }

    private static bool IsAWindowsOne(DesktopWindowBounds bounds) =>
        double.IsFinite(bounds.X)      && double.IsFinite(bounds.Y) &&
        double.IsFinite(bounds.Width)  && double.IsFinite(bounds.Height) &&
        bounds.Width > 0 && bounds.Height > 0;

    /// <summary>
    /// Callers hold the gate, so the increment never races; the first number handed out is 1.
    /// </summary>
    private DesktopWindowId Next() => new() { Number = ++_last };

    private RegisteredDesktopWindow? Find(DesktopWindowId id)
    {
        lock (_gate)
        {
            return _windows.Find(window => window.Id == id);
        }
    }
}
