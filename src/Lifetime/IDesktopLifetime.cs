namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>The life of the app as its host holds it.</summary>
public interface IDesktopLifetime
{
    /// <summary>Asks the app to close.</summary>
    /// <returns>Whether the close was allowed and carried out; false when a close guard refused it.</returns>
    Task<bool> RequestCloseAsync(CancellationToken cancellationToken);
}
