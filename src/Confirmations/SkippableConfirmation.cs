namespace Jalronor.Sdk.Desktop.Confirmations;

/// <summary>A confirmation declared skippable, with the texts the view shows for the skip.</summary>
public sealed record SkippableConfirmation
{
    /// <summary>The confirmation.</summary>
    public required DesktopConfirmation Confirmation { get; init; }

    /// <summary>The type of the labels the view resolves the texts from.</summary>
    public required Type Labels { get; init; }

    /// <summary>The text of the person's choice, naming the confirmation.</summary>
    public required string Label { get; init; }

    /// <summary>The older name of that choice, while it is marked obsolete.</summary>
    public string? Formerly { get; init; }

    /// <summary>Where the person turns the skip back on; null for none.</summary>
    public string? Hint { get; init; }
}
