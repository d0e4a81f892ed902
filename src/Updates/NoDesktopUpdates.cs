namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>
/// The desktop updates of a host that offers none, which never offers one and refuses to
/// apply one, since there is nothing to apply, so that a host may register the desktop
/// feature without naming an origin for its updates.
/// </summary>
public sealed class NoDesktopUpdates : IDesktopUpdates
{
    public Task<DesktopUpdate?> CheckAsync(CancellationToken cancellationToken)
    {
        // A cancellation already requested is honoured, as a check that does work would honour it,
        // even though none is done here.
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult<DesktopUpdate?>(null);
    }

    public Task ApplyAsync(
        DesktopUpdate update, IProgress<int>? progress, Func<CancellationToken, Task<bool>> mayRestart,
        CancellationToken cancellationToken)
    {
        // A null argument is reported before the refusal, as ManifestDesktopUpdates does.
        ArgumentNullException.ThrowIfNull(update);
        ArgumentNullException.ThrowIfNull(mayRestart);

        throw new InvalidOperationException(
            $"The desktop app has no {nameof(DesktopUpdatesOptions.Feed)} of updates configured, so there is no "
            + $"update {update.Version} to apply.");
    }
}
