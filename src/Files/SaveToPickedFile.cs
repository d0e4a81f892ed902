using Jalronor.Sdk.Application.Commands;

namespace Jalronor.Sdk.Desktop.Files;

/// <summary>
/// Offers a file under a suggested name, by the system's picker, and,
/// once the person picks, writes it.
/// </summary>
public sealed record SaveToPickedFile : ICommand<PickedFileSaved>
{
    /// <summary>
    /// The name the file is offered under; the <see cref="Kind" />'s first
    /// extension is appended where the kind does not cover the name. Not
    /// empty.
    /// </summary>
    public required string SuggestedName { get; init; }

    /// <summary>The kind of the content.</summary>
    public required FileKind Kind { get; init; }

    /// <summary>
    /// Writes the content to the stream it is given.
    /// </summary>
    public required Func<Stream, CancellationToken, Task> Write { get; init; }
}
