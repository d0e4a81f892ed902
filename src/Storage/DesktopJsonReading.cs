namespace Jalronor.Sdk.Desktop.Storage;

/// <summary>
/// A file of data, as it is found on the disk.
/// </summary>
public sealed record DesktopJsonReading<T>
{
    /// <summary>What the file holds.</summary>
    public required T Value { get; init; }

    /// <summary>Where the file was moved to, when its content could not be read.</summary>
    public string? MovedAside { get; init; }

    /// <summary>Whether the file is not on the disk, so its value is the default.</summary>
    public bool Missing { get; init; }
}
