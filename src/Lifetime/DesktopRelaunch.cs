namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>Opening the app again through the close guards of its end: once they allow it, the relaunch runs, then the end.</summary>
public sealed class DesktopRelaunch
{
    /// <summary>The guards asked, whose end follows the relaunch.</summary>
    public required DesktopCloseGuards Guards { get; init; }

    /// <summary>Opens the app again.</summary>
    public required Action Relaunch { get; init; }

    /// <summary>Whether a relaunch can be asked: not while an ending is under way.</summary>
    public bool CanRelaunch => !Guards.Ending;

    /// <summary>Asks the guards about a relaunch and, once allowed, relaunches.</summary>
    /// <returns>Whether the relaunch was allowed.</returns>
    public Task<bool> RequestRelaunchAsync(CancellationToken cancellationToken) =>
        Guards.RequestEndAsync(DesktopEnding.Relaunch, () =>
        {
            Relaunch();
            return Task.CompletedTask;
        }, cancellationToken);
}
