namespace Jalronor.Sdk.Desktop.Projects.Exchange;

/// <summary>
/// A connections file read in full, ahead of anything being asked of its content: the
/// candidates in it, whether it could be read at all, or why it is refused.
/// </summary>
public sealed record ConnectionsToImport
{
    /// <summary>
    /// The candidates the file offers, empty when it was unreadable or refused.
    /// </summary>
    public IReadOnlyList<ImportCandidate> Candidates { get; init; } = Array.Empty<ImportCandidate>();

    /// <summary>
    /// Whether the file could be read.
    /// </summary>
    public bool IsReadable { get; init; }

    /// <summary>
    /// Why the file is refused, or <see langword="null"/> when it is not.
    /// </summary>
    public ImportRefusal? Refusal { get; init; }

    /// <summary>
    /// Only Read sets IsReadable, so a refused or unreadable file always reports false.
    /// </summary>
    public static ConnectionsToImport Read(IReadOnlyList<ImportCandidate> candidates)
    {
        ArgumentNullException.ThrowIfNull(candidates);

        return new ConnectionsToImport { Candidates = candidates, IsReadable = true };
    }

    /// <summary>
    /// No candidates and no refusal. It differs from a refused file only by its null Refusal, so
    /// callers must check Refusal to tell the two apart.
    /// </summary>
    public static ConnectionsToImport Unreadable() => new();

    public static ConnectionsToImport Refused(ImportRefusal refusal)
    {
        ArgumentNullException.ThrowIfNull(refusal);

        return new ConnectionsToImport { Refusal = refusal };
    }
}
