namespace Jalronor.Sdk.Desktop.Projects.Exchange;

/// <summary>
/// The outer shape of a connections file: which product wrote it, in which version, and
/// the connections it holds.
/// </summary>
internal sealed record ExchangeEnvelope
{
    /// <summary>
    /// Every member is nullable, so a part missing from the file shows as null.
    /// </summary>
    public string? Product { get; init; }

    public string? ProductName { get; init; }

    public int? Version { get; init; }

    public IReadOnlyList<ExchangeRecord>? Connections { get; init; }
}
