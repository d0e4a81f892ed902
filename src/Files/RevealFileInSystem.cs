using Jalronor.Sdk.Application.Commands;

namespace Jalronor.Sdk.Desktop.Files;

/// <summary>
/// Shows a file in the system's own file browser, selected, without
/// opening it.
/// </summary>
/// <param name="Path">The path of the file to show.</param>
public sealed record RevealFileInSystem(string Path) : ICommand;
