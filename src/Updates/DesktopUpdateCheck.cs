namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>
/// What a desktop update check came back with—see <see cref="DesktopUpdateCheckOutcome"/>. The
/// <see cref="Update"/> property holds the update put forward, when there is one.
/// </summary>
public sealed record DesktopUpdateCheck
{
    /// <summary>The check's verdict.</summary>
    public required DesktopUpdateCheckOutcome Outcome { get; init; }

    /// <summary>The update put forward, when there is one.</summary>
    public DesktopUpdate? Update { get; init; }
}
