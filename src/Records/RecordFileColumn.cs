/*
 * Names a column and gives the function producing its text from each T.
 */
namespace Jalronor.Sdk.Desktop.Records;

public sealed record RecordFileColumn<T>
{
    public required string Name { get; init; }

    public required Func<T, string> Value { get; init; }
}
