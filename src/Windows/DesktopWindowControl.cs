namespace Jalronor.Sdk.Desktop.Windows;

/*
 * What the registry may do with one open peer's window, named as behaviour and owned by nobody, so that whatever drives this seam need not know which framework the window belongs to.
 */
public sealed record DesktopWindowControl
{
    // Asks the peer's window to close.
    public required Action Close { get; init; }
    /// <summary>
    /// The optional actions default to doing nothing, so a control that supplies only Close can
    /// still be activated, retitled, released and resized without null checks.
    /// </summary>
    public Action Activate { get; init; } = static () => { };
    public Action<string> SetTitle { get; init; } = static _ => { };
    public Action Release { get; init; } = static () => { };
    public Action<double, double> Resize { get; init; } = static (_, _) => { };
}
