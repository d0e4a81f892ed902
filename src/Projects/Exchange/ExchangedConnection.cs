using Jalronor.Sdk.Domain;

namespace Jalronor.Sdk.Desktop.Projects.Exchange;

/// <summary>
/// One connection read from a connections file, together with the secrets it names and
/// carries and what of it this computer will not play.
/// </summary>
/// <typeparam name="TDetails"> The domain variant's details, as for every piece of import. </typeparam>
public sealed record ExchangedConnection<TDetails> where TDetails : ISavedProjectDetails
{
    /// <summary>
    /// The project as read from the file.
    /// </summary>
    public required SavedProject<TDetails> Project { get; init; }

    /// <summary>
    /// The keys of the secrets the connection names.
    /// </summary>
    public IReadOnlyList<string> SecretsGiven { get; init; } = Array.Empty<string>();

    /// <summary>
    /// The secrets the file carries for the connection, by key.
    /// </summary>
    public IReadOnlyDictionary<string, string> SecretsCarried { get; init; } =
        new Dictionary<string, string>(StringComparer.Ordinal);

    /// <summary>
    /// What this computer will not play of the connection.
    /// </summary>
    public IReadOnlyList<ImportWarning> Warnings { get; init; } = Array.Empty<ImportWarning>();

    /// <summary>
    /// Shows the name alone, so lists and debugger views read by name, and the carried secrets
    /// never appear in the text.
    /// </summary>
    public override string ToString() => Project.Name.Value;
}
