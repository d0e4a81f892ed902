using Jalronor.Sdk.Domain;

namespace Jalronor.Sdk.Desktop.Projects.Exchange;

/// <summary>
/// The connections read for an import, or why this computer will not take them.
/// </summary>
/// <typeparam name="TDetails"> The domain variant's details, as for every piece of import. </typeparam>
public sealed record ConnectionsImport<TDetails> where TDetails : ISavedProjectDetails
{
    /// <summary>
    /// The connections read, empty when the import was refused.
    /// </summary>
    public IReadOnlyList<ExchangedConnection<TDetails>> Connections { get; init; } =
        Array.Empty<ExchangedConnection<TDetails>>();

    /// <summary>
    /// Why the import was refused, or <see langword="null"/> when it was not.
    /// </summary>
    public ImportRefusal? Refusal { get; init; }

    /// <summary>
    /// A read import never carries a refusal. An empty list is still a read, not a refusal.
    /// </summary>
    public static ConnectionsImport<TDetails> Read(
        IReadOnlyList<ExchangedConnection<TDetails>> connections)
    {
        ArgumentNullException.ThrowIfNull(connections);

        return new ConnectionsImport<TDetails> { Connections = connections };
    }

    /// <summary>
    /// A refusal leaves Connections empty, as that property promises, so callers cannot see both
    /// connections and a refusal.
    /// </summary>
    public static ConnectionsImport<TDetails> Refused(ImportRefusal refusal)
    {
        ArgumentNullException.ThrowIfNull(refusal);

        return new ConnectionsImport<TDetails> { Refusal = refusal };
    }
}
