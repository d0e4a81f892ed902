namespace Jalronor.Sdk.Desktop.Confirmations;

/// <summary>The confirmations the person may skip, and which of them are skipped now.</summary>
public sealed record DesktopConfirmationChoices
{
    /// <summary>The answer when the app declares no confirmation.</summary>
    public static DesktopConfirmationChoices None { get; } = new() { Confirmations = [], Skipped = [] };

    /// <summary>Each confirmation declared skippable, in the order declared.</summary>
    public required IReadOnlyList<SkippableConfirmation> Confirmations { get; init; }

    /// <summary>The keys of those skipped now.</summary>
    public required IReadOnlyList<string> Skipped { get; init; }
}
