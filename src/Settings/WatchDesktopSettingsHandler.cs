/*
 * Streams the desktop settings: ChangesOf.WatchAsync subscribes to the shared state's Changed
 * event, reads the store once for the first value, and unsubscribes when the stream ends.
 */
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Watching;

namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>Watches the settings: the current ones as <see cref="GetDesktopSettings"/> reads them, then each change.</summary>
internal sealed class WatchDesktopSettingsHandler(IDesktopSettingsStore store, DesktopSettingsState state)
    : IStreamQueryHandler<WatchDesktopSettings, DesktopSettings>
{
    /// <inheritdoc />
    public IAsyncEnumerable<DesktopSettings> Handle(WatchDesktopSettings query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        return ChangesOf.WatchAsync<DesktopSettings>(
            changed => state.Changed += changed,
            changed => state.Changed -= changed,
            async token =>
            {
                // The save count is taken before the await, so Read gets the count as it stood
                // when this read began, not after the store answered.
                var savesWhenRead = state.Saves;
                state.Read(await store.ReadAsync(token).ConfigureAwait(false), savesWhenRead);
                // Answers the state's value after Read, not the value just read, so the first item
                // is what the state holds.
                return state.Current;
            },
            cancellationToken);
    }
}
