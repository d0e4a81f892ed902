using System.Globalization;

namespace Jalronor.Sdk.Desktop.Windows;

/*
 * The desktop's own identity, counted by its own registry.
 */
public readonly record struct DesktopWindowId
{
    public required int Number { get; init; }

    /// <summary>
    /// Invariant culture keeps the number's text the same whatever the thread's culture is.
    /// </summary>
    public override string ToString() => Number.ToString(CultureInfo.InvariantCulture);
}
