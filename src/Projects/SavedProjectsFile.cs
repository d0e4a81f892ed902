/*
 * Keeps an app's saved projects in one JSON file of the data folder, turning each stored record
 * into a SavedProject and back, with colours stored as strings from a fixed table. Every read and
 * change runs under one semaphore, so a change reads the current projects, applies the caller's
 * function and writes the result with no other read or change in between. A change is either
 * written at once or handed to the file to be written later, and FlushAsync passes on to the file.
 * When the file is missing, the earlier version's reader is asked, and its projects are written
 * straight away.
 */
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Jalronor.Sdk.Desktop.Storage;
using Jalronor.Sdk.Domain.Identifiers;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// The saved projects kept in one file of the folder of data, as a <see cref="SavedProjectsEnvelope"/>. Content it
/// cannot read is moved aside and reported; with no file, an earlier version's reader is asked once.
/// </summary>
internal sealed class SavedProjectsFile<TDetails> : ISavedProjectsStore<TDetails>, IDesktopPendingWriter, IDisposable, IAsyncDisposable
    where TDetails : ISavedProjectDetails
{
    /// <summary>The colour each <see cref="IdentityColor"/> is kept as, by its value.</summary>
    private static readonly string[] Colors = ["#E5484D", "#F76B15", "#FFB224", "#30A46C", "#12A594", "#0090FF", "#3E63DD", "#8E4EC6", "#D6409F"];

    private readonly DesktopJsonFile<SavedProjectsDocument> _file;
    private readonly JsonTypeInfo<TDetails> _details;
    private readonly ISavedProjectsLegacyReader<TDetails>? _earlier;
    /// <summary>
    /// Admits one read or change at a time; ReadInTurnAsync expects to run while this is held.
    /// </summary>
    private readonly SemaphoreSlim _turn = new(1, 1);

    public SavedProjectsFile(IAppDataFolder folder, string fileName, JsonTypeInfo<TDetails> details,
        ISavedProjectsLegacyReader<TDetails>? earlier, TimeProvider clock, ILogger<SavedProjectsFile<TDetails>> log)
    {
        ArgumentNullException.ThrowIfNull(details);
        _details = details;
        _earlier = earlier;
        // Readable is handed to the file as its check of stored content: a document passes only
        // when every record converts into a project.
        _file = new(folder, fileName, SavedProjectsJsonContext.Default.SavedProjectsDocument, SavedProjectsDocument.Empty, clock, log, Readable);
    }

    /// <inheritdoc />
    public async ValueTask<SavedProjectsReading<TDetails>> ReadAsync(CancellationToken cancellationToken)
    {
        await _turn.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            return await ReadInTurnAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _turn.Release();
        }
    }

    /// <inheritdoc />
    public ValueTask UpdateAsync(
        Func<IReadOnlyList<SavedProject<TDetails>>, IReadOnlyList<SavedProject<TDetails>>?> change,
        CancellationToken cancellationToken) => ChangeAsync(change, soon: false, cancellationToken);

    /// <summary>Applies the change at once and writes the file after the pause.</summary>
    public ValueTask UpdateSoonAsync(
        Func<IReadOnlyList<SavedProject<TDetails>>, IReadOnlyList<SavedProject<TDetails>>?> change,
        CancellationToken cancellationToken) => ChangeAsync(change, soon: true, cancellationToken);

    /// <inheritdoc />
    public ValueTask FlushAsync(CancellationToken cancellationToken) => _file.FlushAsync(cancellationToken);

    /// <inheritdoc />
    public void Dispose() => _file.Dispose();

    /// <inheritdoc />
    public ValueTask DisposeAsync() => _file.DisposeAsync();

    private async ValueTask ChangeAsync(
        Func<IReadOnlyList<SavedProject<TDetails>>, IReadOnlyList<SavedProject<TDetails>>?> change,
        bool soon,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(change);
        // Held across the read, the change and the write, so two changes in a row each see the
        // other's result rather than both starting from the same list.
        await _turn.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var updated = change((await ReadInTurnAsync(cancellationToken).ConfigureAwait(false)).Projects);
            // A null from the change means there is nothing to save, and the file is left as it
            // was.
            if (updated is null)
            {
                return;
            }

            InMemorySavedProjectsStore<TDetails>.ThrowIfNotKept(updated);
            var document = DocumentOf(updated);
            if (soon)
            {
                // Handed to the file to be written after the pause, so this returns without
                // waiting for the write.
                _file.Keep(document);
            }
            else
            {
                await _file.WriteAsync(document, cancellationToken).ConfigureAwait(false);
            }
        }
        finally
        {
            _turn.Release();
        }
    }

    private async ValueTask<SavedProjectsReading<TDetails>> ReadInTurnAsync(CancellationToken cancellationToken)
    {
        var reading = await _file.ReadAsync(cancellationToken).ConfigureAwait(false);
        // Only a missing file reaches the earlier reader; when that reader returns null, the
        // file's own reading below is used as it is.
        if (reading.Missing && _earlier is not null
            && await _earlier.ReadAsync(cancellationToken).ConfigureAwait(false) is { } earlier)
        {
            // Written at once, so the earlier reader is asked this once and the next start reads the file.
            await _file.WriteAsync(DocumentOf(earlier), cancellationToken).ConfigureAwait(false);
            return new() { Projects = earlier };
        }

        // MovedAside is passed on so the caller can learn that stored content was set aside.
        return new()
        {
            Projects = [.. reading.Value.Envelope!.Projects.Select(ProjectOf)],
            MovedAside = reading.MovedAside,
        };
    }

    private bool Readable(SavedProjectsDocument document)
    {
        try
        {
            // Count() forces every record through ProjectOf. Any record that fails with one of the
            // caught exceptions makes the whole document unreadable. A document with no envelope
            // or no project list is unreadable as well.
            return document.Envelope?.Projects is { } projects && projects.Select(ProjectOf).Count() == projects.Count;
        }
        catch (Exception unreadable) when (unreadable is JsonException or FormatException or ArgumentException or InvalidOperationException)
        {
            return false;
        }
    }

    private SavedProject<TDetails> ProjectOf(SavedProjectRecord record)
    {
        if (!SavedProjectName.TryParse(record.Name, out var name, out _))
        {
            throw new FormatException("A saved project has no name.");
        }

        ProjectFolderName? folder = null;
        if (record.Folder is not null && !ProjectFolderName.TryParse(record.Folder, out folder, out _))
        {
            throw new FormatException("A saved project is in a folder without a name.");
        }

        // The stored string is matched against Colors ignoring case. A string in the sixth slot,
        // in any casing, gives 5, which is Blue. Null, or a string not in the table, gives -1 and
        // so no chosen colour.
        int color = record.Color is null ? -1 : Array.FindIndex(Colors, kept => string.Equals(kept, record.Color, StringComparison.OrdinalIgnoreCase));
        return new SavedProject<TDetails>
        {
            Id = Identifier.Parse<SavedProjectId>(record.Id),
            Name = name,
            Folder = folder,
            Favorite = record.Favorite,
            ChosenColor = color >= 0 ? (IdentityColor)color : null,
            CreatedAt = record.CreatedAt,
            MissingSecrets = record.MissingSecrets ?? [],
            Details = record.Details.Deserialize(_details) ?? throw new FormatException("A saved project has no details."),
        };
    }

    /// <summary>
    /// Each colour is written as Colors[(int)color], so the table must stay in the order of
    /// IdentityColor's values for ProjectOf to read back the same colour.
    /// </summary>
    private SavedProjectsDocument DocumentOf(IReadOnlyList<SavedProject<TDetails>> projects) => new()
    {
        Envelope = new SavedProjectsEnvelope
        {
            Version = SavedProjectsEnvelope.CurrentVersion,
            Projects = [.. projects.Select(project => new SavedProjectRecord
            {
                Id = project.Id.ToCanonicalString(),
                Name = project.Name.Value,
                Folder = project.Folder?.Value,
                Favorite = project.Favorite,
                Color = project.ChosenColor is { } color ? Colors[(int)color] : null,
                CreatedAt = project.CreatedAt,
                MissingSecrets = project.MissingSecrets,
                Details = JsonSerializer.SerializeToElement(project.Details, _details),
            })],
        },
    };
}
