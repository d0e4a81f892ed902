using Jalronor.Sdk.Application.Commands;

namespace Jalronor.Sdk.Desktop.Welcome;

/// <summary>
/// The command that keeps a welcome as the last one seen: the page's markup and the classes of
/// its root element, in what state the surface left them.
/// </summary>
/// <param name="Html">The markup to keep, its length within <see cref="MaximumHtmlBytes"/>.</param>
/// <param name="RootClasses">The classes of the root that keep it the styling it was seen with.</param>
public sealed record KeepLastWelcome(string Html, string RootClasses) : ICommand
{
    /// <summary>The largest welcome kept: 512 KiB of markup, its length in UTF-8.</summary>
    public const int MaximumHtmlBytes = 512 * 1024;
}
