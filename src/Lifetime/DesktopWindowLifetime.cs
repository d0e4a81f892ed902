using Jalronor.Sdk.Desktop.Windows;

namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>The life of the app as a window's scope sees it: a close closes the scope's window when one is attached, else the app.</summary>
public sealed class DesktopWindowLifetime : IDesktopLifetime
{
    /// <summary>The life of the app.</summary>
    public required IDesktopLifetime App { get; init; }

    /// <summary>The scope of the window.</summary>
    public required DesktopWindowScope Scope { get; init; }

    /// <inheritdoc />
    public Task<bool> RequestCloseAsync(CancellationToken cancellationToken) =>
        Scope.Window is { } window ? window.RequestCloseAsync(cancellationToken) : App.RequestCloseAsync(cancellationToken);
}
