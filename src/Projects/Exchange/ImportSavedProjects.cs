using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Projects.Exchange;

/// <summary>
/// Takes the checked candidates in: re-reads the file at
/// <see cref="Path"/> and saves the <see cref="Chosen"/> candidates.
/// </summary>
public sealed record ImportSavedProjects<TDetails>(
    string? Path,
    IReadOnlyList<ImportCandidate> Chosen) : ICommand<ImportSavedProjectsAnswer>
    where TDetails : ISavedProjectDetails;

/// <summary>What importing did.</summary>
public sealed record ImportSavedProjectsAnswer
{
    /// <summary>The ids that landed.</summary>
    public IReadOnlyList<Guid> Imported { get; init; } = Array.Empty<Guid>();

    /// <summary>How many arrived.</summary>
    public int Count => Imported.Count;

    /// <summary>The projects in <paramref name="imported"/> were saved.</summary>
    public static ImportSavedProjectsAnswer Saved(IReadOnlyList<Guid> imported)
    {
        // Null is refused so Count, which reads Imported, never meets a null list.
        ArgumentNullException.ThrowIfNull(imported);
        return new() { Imported = imported };
    }

    /// <summary>True only when the file could not be read at all.</summary>
    public bool IsUnreadable { get; init; }

    /// <summary>The file would not read.</summary>
    public static ImportSavedProjectsAnswer Unreadable() =>
        new() { IsUnreadable = true };
}

/// <summary>
/// Holds nothing from the preview. Each command reads the file afresh, and only the candidates
/// bring back the user's choices, such as a new name.
/// </summary>
internal sealed class ImportSavedProjectsHandler<TDetails>
    : ICommandHandler<ImportSavedProjects<TDetails>, ImportSavedProjectsAnswer>
    where TDetails : ISavedProjectDetails
{
    private readonly SavedProjectImports<TDetails> _imports;

    public ImportSavedProjectsHandler(SavedProjectImports<TDetails> imports)
    {
        ArgumentNullException.ThrowIfNull(imports);
        _imports = imports;
    }

    public async Task<ImportSavedProjectsAnswer> HandleAsync(
        ImportSavedProjects<TDetails> command,
        CancellationToken cancellationToken)
    {
        // A null Path goes on as an empty string and a null Chosen as an empty list, so neither
        // reaches the imports as null.
        ArgumentNullException.ThrowIfNull(command);

        // The file is read again; the candidates carry the chosen values back.
        ConnectionsImport<TDetails> read = await _imports.ReadFileAsync(
            command.Path ?? "", cancellationToken).ConfigureAwait(false);

        return await _imports.SaveAsync(
            read,
            command.Chosen ?? Array.Empty<ImportCandidate>(),
            cancellationToken).ConfigureAwait(false);
    }
}
