namespace Jalronor.Sdk.Desktop.Confirmations;

/// <summary>A confirmation the app asks before an action.</summary>
/// <param name="Key">What it is known and kept by.</param>
/// <param name="Skipping">Whether the person may skip it.</param>
public sealed record DesktopConfirmation(string Key, DesktopConfirmationSkipping Skipping);
