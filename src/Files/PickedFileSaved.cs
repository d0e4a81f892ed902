namespace Jalronor.Sdk.Desktop.Files;

/// <summary>
/// A save the person was asked to pick a place for, in its outcome.
/// </summary>
public sealed record PickedFileSaved
{
    /// <summary>What became of the save.</summary>
    public required PickedFileSavedOutcome Outcome { get; init; }

    /// <summary>
    /// The name the save was offered under.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Where the file was saved. Only with
    /// <see cref="PickedFileSavedOutcome.Saved">Saved</see>.
    /// </summary>
    public string? Path { get; init; }

    /// <summary>
    /// Why the save was refused. Only with
    /// <see cref="PickedFileSavedOutcome.Refused">Refused</see>.
    /// </summary>
    public FileSavingFailure? Failure { get; init; }
}
