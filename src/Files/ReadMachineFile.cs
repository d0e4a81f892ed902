using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Files;

/// <summary>
/// Reads a file from anywhere on this machine.
/// </summary>
/// <param name="Path">The path of the file to read.</param>
public sealed record ReadMachineFile(string Path) : IQuery<MachineFileReading<byte[]>>;
