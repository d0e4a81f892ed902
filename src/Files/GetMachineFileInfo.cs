using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Files;

/// <summary>Gets the length and modification instant of the file a path names.</summary>
/// <param name="Path">The path of the file the query names.</param>
public sealed record GetMachineFileInfo(string Path) : IQuery<MachineFileReading<MachineFileInfo>>;
