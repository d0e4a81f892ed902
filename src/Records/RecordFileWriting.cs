namespace Jalronor.Sdk.Desktop.Records;

/// <summary>
/// The outcome of writing a file of records.
/// </summary>
/// <param name="Written">
/// The records written; the file holds that many, and where <paramref name="Stopped"/> is not set,
/// every one the enumeration held.
/// </param>
/// <param name="Stopped">
/// <see langword="true"/> where a stop was what ended the writing, so that the file holds the
/// start of the enumeration rather than all of it.
/// </param>
public sealed record RecordFileWriting
{
    /// <summary>
    /// Gets the number of records written.
    /// </summary>
    /// <returns>
    /// The number of records written; the file holds that many, and where <see cref="Stopped"/> is not set,
    /// every one the enumeration held.
    /// </returns>
    public required int Written { get; init; }

    /// <summary>
    /// Gets a value indicating whether the writing was stopped before the enumeration ended.
    /// </summary>
    /// <returns>
    /// A value indicating whether the writing was stopped before the enumeration ended.
    /// </returns>
    public required bool Stopped { get; init; }
}
