using Jalronor.Sdk.Application.Commands;

namespace Jalronor.Sdk.Desktop.Files;

/// <summary>
/// Opens a file with the program the system assigns to it.
/// </summary>
/// <param name="Path">The path of the file to open.</param>
public sealed record OpenFileInSystem(string Path) : ICommand;
