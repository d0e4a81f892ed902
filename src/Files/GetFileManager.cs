using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Files;

/// <summary>Gets the file manager of the file viewer the host registered.</summary>
public sealed record GetFileManager : IQuery<FileManager>;
