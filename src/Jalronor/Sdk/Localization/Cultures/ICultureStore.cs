namespace Jalronor.Sdk.Localization.Cultures;

/// <summary>Keeps the culture the person wished for.</summary>
public interface ICultureStore
{
    /// <summary>The culture kept; null when none.</summary>
    ValueTask<string?> ReadAsync(CancellationToken cancellationToken = default);

    /// <summary>Keeps a culture.</summary>
    ValueTask WriteAsync(string cultureName, CancellationToken cancellationToken = default);
}
