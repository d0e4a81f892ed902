using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Files;

/// <summary>
/// Asks the person to pick a file to open.
/// </summary>
/// <param name="Kinds">The kinds the pick filters by.</param>
public sealed record PickFileToOpen(IReadOnlyList<FileKind> Kinds) : IQuery<string?>;
