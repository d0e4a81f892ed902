using Jalronor.Sdk.Application.Commands;

namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>
/// Downloads the desktop app's update that has been offered.
/// </summary>
public sealed record DownloadDesktopUpdate : ICommand;
