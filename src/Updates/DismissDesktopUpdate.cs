using Jalronor.Sdk.Application.Commands;

namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>
/// Dismisses the desktop app's update that has been offered.
/// </summary>
public sealed record DismissDesktopUpdate : ICommand;
