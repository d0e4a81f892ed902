namespace Jalronor.Sdk.Desktop.Updates;

using Jalronor.Sdk.Application.Commands;

/// <summary>
/// Command to apply a <em>staged</em> desktop update.
/// </summary>
public sealed record ApplyDesktopUpdate : ICommand;
