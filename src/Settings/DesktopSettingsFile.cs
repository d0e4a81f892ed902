using System;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Desktop.Storage;

namespace Jalronor.Sdk.Desktop.Settings;

/// <value>
/// Settings read and written as a JSON object in the app's data directory,
/// changed as a whole under a lock so none is lost to another by a race.
/// </value>
internal sealed class DesktopSettingsFile : IDesktopSettingsStore {
    private DesktopJsonFile<JsonObject> _file;
    public const string FileName = "settings.json";
    /// <summary>
    /// One lock covers every read of a document and every change built from one, so no two of them
    /// walk a document at once.
    /// </summary>
    private readonly Lock _reading = new();

    /// Reads and writes the settings through a file.
    ///
    /// <param name="file">The file.</param>
    public DesktopSettingsFile(DesktopJsonFile<JsonObject> file) => _file = file;

    /// Reads the settings, the defaults for whatever is absent.
    ///
    /// <param name="cancellationToken">Cancels the request to read settings.</param>
    /// <returns>The settings.</returns>
    public async ValueTask<DesktopSettings> ReadAsync(
        CancellationToken cancellationToken) {
        DesktopJsonReading<JsonObject> reading = await _file
            .ReadAsync(cancellationToken).ConfigureAwait(false);
        // The file is read before the lock is taken, since C# forbids an await inside a lock.
        lock (_reading) {
            return DesktopSettingsDocument.Read(reading.Value);
        }
    }

    /// Lets a function change the settings and writes the result, as one
    /// action, a lost write impossible.
    ///
    /// <param name="change">The change; not <see langword="null" />.</param>
    /// <param name="cancellationToken">Cancels the request to update settings.</param>
    /// <returns>The settings after the change.</returns>
    /// <exception cref="ArgumentNullException">
    /// When <paramref name="change"/> is <see langword="null" />.
    /// </exception>
    public async ValueTask<DesktopSettings> UpdateAsync(
        Func<DesktopSettings, DesktopSettings> change,
        CancellationToken cancellationToken) {
        ArgumentNullException.ThrowIfNull(change, nameof(change));

        // This is set inside the callback and stays null only if the file never runs it.
        DesktopSettings kept = null;
        await _file.UpdateAsync(document => {
            lock (_reading) {
                // The change sees the document as read inside the file's update, not an earlier
                // read, so concurrent updates each build on the last.
                kept = change(DesktopSettingsDocument.Read(document));
                // A null result is refused before Write runs; the exception names change, since
                // that function produced it.
                ArgumentNullException.ThrowIfNull(kept, nameof(change));
                return DesktopSettingsDocument.Write(document, kept);
            }
        }, cancellationToken).ConfigureAwait(false);

        return kept;
    }

    /// A desktop's own piece of settings, under the name it picked, the
    /// piece's default where nothing is kept under that name or the thing it
    /// is kept as does not fit it.
    ///
    /// <typeparam name="T">The shape of the piece.</typeparam>
    /// <param name="section">The section.</param>
    /// <param name="cancellationToken">Cancels the request to read settings.</param>
    /// <returns>The piece.</returns>
    /// <exception cref="ArgumentNullException">
    /// When <paramref name="section"/> is <see langword="null" />.
    /// </exception>
    public async ValueTask<T> ReadSectionAsync<T>(
        IDesktopSettingsSection<T> section, CancellationToken cancellationToken) {
        ArgumentNullException.ThrowIfNull(section, nameof(section));

        DesktopJsonReading<JsonObject> reading = await _file
            .ReadAsync(cancellationToken).ConfigureAwait(false);
        lock (_reading) {
            return DesktopSettingsDocument.ReadSection(reading.Value, section);
        }
    }

    /// Writes a desktop's own piece of settings under the name it picked, the
    /// rest of what is kept left alone.
    ///
    /// <typeparam name="T">The shape of the piece.</typeparam>
    /// <param name="section">The section.</param>
    /// <param name="value">The piece; not <see langword="null" />.</param>
    /// <param name="cancellationToken">Cancels the request to write settings.</param>
    /// <returns>A task that completes when the settings are written.</returns>
    /// <exception cref="ArgumentNullException">
    /// When <paramref name="section"/> or <paramref name="value"/> is
    /// <see langword="null" />.
    /// </exception>
    public async ValueTask WriteSectionAsync<T>(
        IDesktopSettingsSection<T> section, T value,
        CancellationToken cancellationToken) {
        ArgumentNullException.ThrowIfNull(section, nameof(section));
        ArgumentNullException.ThrowIfNull(value, nameof(value));

        // Only the section's key is replaced; the settings and every other entry are copied as
        // they are.
        await _file.UpdateAsync(document => {
            lock (_reading) {
                return DesktopSettingsDocument.WriteSection(
                    document, section, value);
            }
        }, cancellationToken).ConfigureAwait(false);
    }
}
