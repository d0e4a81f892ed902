namespace Jalronor.Sdk.Domain;

/// <summary>Why something was refused: a code callers match on, a message for people, and what it concerns.</summary>
public sealed record Error
{
    /// <summary>The code callers match on.</summary>
    public required string Code { get; init; }

    /// <summary>The message for people.</summary>
    public string Message { get; init; } = "";

    /// <summary>What the refusal concerns: a field or a reason.</summary>
    public IReadOnlyList<string> Subjects { get; init; } = [];
}
