using ChromeWindow = Jalronor.Sdk.Desktop.Window.IDesktopWindow;

namespace Jalronor.Sdk.Desktop.Windows;

/*
 * What one open window is, in the hosting desktop's own terms rather than the application's: the peer window, and the host's own window around that peer.
 *
 * A scope starts empty while its window is still being built, and is attached once rather than replaced.
 */
public sealed class DesktopWindowScope
{
    private IDesktopWindow? _window;

    public IDesktopWindow? Window => Volatile.Read(in _window);

    public ChromeWindow? Chrome { get; private set; }

    /*
     * Names the window, once: rebinding is refused rather than honoured.
     */
    public void Attach(IDesktopWindow window, ChromeWindow chrome)
    {
        ArgumentNullException.ThrowIfNull(window);

        // The compare-exchange lets only the first of concurrent Attach calls succeed; any later
        // call throws before Chrome is touched.
        if (Interlocked.CompareExchange(ref _window, window, comparand: null) is not null)
        {
            throw new InvalidOperationException("The scope already belongs to a window, and a scope belongs to one window only.");
        }

        // Chrome is set after the window is published, so a reader can briefly see Window set
        // while Chrome is still null.
        Chrome = chrome;
    }
}
