namespace Jalronor.Sdk.Desktop.Files;

/// <summary>
/// Writes to a picked place so an interrupted write leaves nothing under
/// the picked name.
/// </summary>
/// <remarks>
/// The content lands beside the pick under a second name, and is moved to
/// the picked name only once it is whole. An interrupted write removes the
/// second file, and an empty file found at the pick beforehand.
/// </remarks>
internal static class PickedFileSaving
{
    /// <summary>
    /// Offers <paramref name="suggestedName"/> by <paramref name="pick"/>
    /// and, once the person picks, writes by <paramref name="write"/>
    /// off the caller's thread.
    /// </summary>
    /// <returns>Where the file was saved, or null where the pick was
    /// cancelled.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="pick"/> or
    /// <paramref name="write"/> is null.</exception>
    /// <exception cref="ArgumentException"><paramref name="suggestedName"/>
    /// is not a file name.</exception>
    /// <exception cref="OperationCanceledException">The token is
    /// cancelled.</exception>
    public static async Task<string?> SaveAsync(
        Func<string, CancellationToken, Task<string?>> pick,
        string suggestedName,
        Func<Stream, CancellationToken, Task> write,
        CancellationToken cancellationToken)
    {
        // The name is checked before the pick, so a bad name never opens the picker.
        ArgumentNullException.ThrowIfNull(pick);
        FileName.ThrowIfNotAFileName(suggestedName, nameof(suggestedName));
        ArgumentNullException.ThrowIfNull(write);
        cancellationToken.ThrowIfCancellationRequested();

        // A null pick means the person cancelled; nothing is written and no file is created.
        var picked = await pick(suggestedName, cancellationToken).ConfigureAwait(false);
        if (picked is null)
        {
            return null;
        }

        // The write always starts; it heeds the token itself.
        return await Task.Run(() => WriteAsync(picked, write, cancellationToken), CancellationToken.None)
            .ConfigureAwait(false);
    }

    private static async Task<string> WriteAsync(
        string picked,
        Func<Stream, CancellationToken, Task> write,
        CancellationToken cancellationToken)
    {
        // An empty file already at the pick, as a picker may leave, is noted
        // so an interrupted write can remove it.
        var destination = new FileInfo(picked);
        // Noted before staging, since the picker may create the pick as an empty file.
        var heldEmpty = destination is { Exists: true, Length: 0 };

        // The content lands beside the pick, so the move stays on one
        // volume.
        var directory = Path.GetDirectoryName(picked)
            ?? throw new ArgumentException($"'{picked}' lies in no folder.");
        // A fresh Guid per save keeps two saves to one pick from sharing a staging file; the
        // leading dot hides it on some systems.
        var staging = Path.Combine(
            directory, $".{Path.GetFileName(picked)}.{Guid.NewGuid():N}.saving");

        try
        {
            cancellationToken.ThrowIfCancellationRequested();

            // CreateNew fails rather than overwrite a file that already holds the staging name.
            await using (var stream = new FileStream(
                staging,
                FileMode.CreateNew,
                FileAccess.Write,
                FileShare.Read,
                bufferSize: 4096,
                FileOptions.Asynchronous))
            {
                await write(stream, cancellationToken).ConfigureAwait(false);

                // A cancel during the write leaves the pick untouched.
                cancellationToken.ThrowIfCancellationRequested();

                // Flushed inside the using, so the bytes are on disk before the move.
                await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
            }

            // The move replaces any file at the pick in one step, so the picked name never holds
            // part of the content.
            File.Move(staging, picked, overwrite: true);
        }
        catch
        {
            // Deleting a staging file that was never created does not throw, so a failure before
            // the stream opens still reaches the rethrow.
            File.Delete(staging);

            // An empty file found at the pick before the write is removed
            // if it is still empty; one since filled is left as it is.
            if (heldEmpty)
            {
                destination = new FileInfo(picked);
                if (destination is { Exists: true, Length: 0 })
                {
                    File.Delete(picked);
                }
            }

            // The original failure, cancellation included, reaches the caller once cleanup is
            // done.
            throw;
        }

        return picked;
    }
}
