namespace Jalronor.Sdk.Desktop.Updates;

using Jalronor.Sdk.Application.Commands;

/// <summary>
/// Command to check for a desktop update. Returns the check's outcome.
/// </summary>
public sealed record CheckForDesktopUpdate : ICommand<DesktopUpdateCheck>;
