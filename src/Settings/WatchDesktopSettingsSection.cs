using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Watching;

namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>Watches a section of the settings: its value, then each change.</summary>
/// <typeparam name="T">The value of the section.</typeparam>
public sealed record WatchDesktopSettingsSection<T> : IStreamQuery<T>;

/// <summary>Streams the section's state: read from the store first, then each value it is changed to.</summary>
internal sealed class WatchDesktopSettingsSectionHandler<T>(IDesktopSettingsStore store, DesktopSettingsSectionState<T> state)
    : IStreamQueryHandler<WatchDesktopSettingsSection<T>, T>
{
    /// <inheritdoc />
    public IAsyncEnumerable<T> Handle(WatchDesktopSettingsSection<T> query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        return ChangesOf.WatchAsync<T>(
            changed => state.Changed += changed,
            changed => state.Changed -= changed,
            token => state.ReadAsync(store, token),
            cancellationToken);
    }
}
