namespace Jalronor.Sdk.Desktop.Projects.Exchange;

/// <summary>
/// A rule's message about a project, carried through unchanged and
/// <em>graded by which rule said it</em> (<see cref="Code"/>).
/// </summary>
public sealed record ImportWarning
{
    /// <summary>Which rule said it.</summary>
    public required string Code { get; init; }

    /// <summary>What the rule was talking about — a kind or secret <em>name</em>, never content.</summary>
    public required string Subject { get; init; }
}
