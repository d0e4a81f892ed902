namespace Jalronor.Sdk.Desktop.Links;

/// <summary>Opens addresses outside the app, in the person's browser.</summary>
public interface IExternalLinks
{
    /// <summary>Opens <paramref name="address"/>.</summary>
    Task OpenAsync(Uri address, CancellationToken cancellationToken);
}
