namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>Work the host runs once at start up, before the first window.</summary>
public interface IDesktopStartupWork
{
    /// <summary>Runs the work.</summary>
    Task RunAsync(CancellationToken cancellationToken);
}
