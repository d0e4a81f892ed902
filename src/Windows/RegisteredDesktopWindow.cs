/*
 * A window held by DesktopWindowRegistry, passing close guards to its DesktopCloseGuards and
 * window actions to its DesktopWindowControl. Close marks it closing before asking the control to
 * close; Closed runs once, disposing the included handle, leaving the registry, then releasing the
 * control. LetGo records bounds once, after which Moved reports only bounds differing from the
 * last.
 */
using Jalronor.Sdk.Desktop.Lifecycle;
using Jalronor.Sdk.Desktop.Lifetime;

namespace Jalronor.Sdk.Desktop.Windows;

/// <summary>
/// A window the registry keeps, with its close guards and the control of it.
/// </summary>
public sealed class RegisteredDesktopWindow : IDesktopWindow
{
    private readonly DesktopWindowRegistry _registry;
    private readonly DesktopWindowControl _control;
    private readonly IDisposable _included;
    private readonly Lock _gate = new();
    /// <summary>
    /// These are ints rather than bools so Volatile and Interlocked can read and swap them; 1 means
    /// set.
    /// </summary>
    private int _closing;
    private int _closed;
    private bool _letGo;
    private DesktopWindowBounds? _bounds;

    internal RegisteredDesktopWindow(
        DesktopWindowRegistry registry,
        DesktopWindowId id,
        DesktopCloseGuards guards,
        DesktopWindowControl control,
        IDisposable included)
    {
        _registry = registry;
        _control = control;
        _included = included;
        Id = id;
        Guards = guards;
    }

    public DesktopWindowId Id { get; }

    public DesktopCloseGuards Guards { get; }

    public bool HasGuards => Guards.HasGuards;

    public bool Closing => Volatile.Read(ref _closing) == 1;

    public void Close()
    {
        Volatile.Write(ref _closing, 1);
        _control.Close();
    }

    public Task<bool> RequestCloseAsync(CancellationToken cancellationToken) =>
        Guards.RequestCloseAsync(cancellationToken);

    public IDisposable AddCloseGuard(Func<CancellationToken, Task<bool>> canClose) =>
        Guards.AddCloseGuard(canClose);

    public IDisposable AddCloseGuard(
        Func<DesktopEnding, CancellationToken, Task<bool>> canClose) =>
        Guards.AddCloseGuard(canClose);

    /// <summary>
    /// Records the window gone, once: out of the registry before its control
    /// is released.
    /// </summary>
    public void Closed()
    {
        // Exchange sends a second or concurrent call back here, so removal and release happen at
        // most once.
        if (Interlocked.Exchange(ref _closed, 1) != 0)
        {
            return;
        }

        // Closing is set here too, so a window closed without Close still reports Closing as true.
        Volatile.Write(ref _closing, 1);
        _included.Dispose();
        _registry.Remove(this);
        _control.Release();
    }

    public void LetGo(DesktopWindowBounds placed)
    {
        lock (_gate)
        {
            if (_letGo)
            {
                return;
            }

            _letGo = true;
            _bounds = placed;
        }
    }

    /// <summary>
    /// Before LetGo, any bounds counts as a change and is recorded. After LetGo at 0,0,800,600, the
    /// same bounds return false, while 0,0,900,600 returns true and becomes the last.
    /// </summary>
    internal bool Moved(DesktopWindowBounds bounds)
    {
        lock (_gate)
        {
            // Once let go, bounds that repeat the last ones are no change.
            if (_letGo && _bounds == bounds)
            {
                return false;
            }

            _bounds = bounds;

            return true;
        }
    }

    internal void Activate() => _control.Activate();

    internal void SetTitle(string title) => _control.SetTitle(title);

    internal void Resize(double width, double height) => _control.Resize(width, height);
}
