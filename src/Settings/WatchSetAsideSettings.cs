using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Watching;

namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>Watches the path of a settings file that was set aside as unreadable: null when none, then each change.</summary>
public sealed record WatchSetAsideSettings : IStreamQuery<string?>;

/// <summary>
/// Streams <see cref="DesktopSettingsSetAside.Path"/>. Its event is raised while the settings file holds its
/// gate, so the handler only queues the change and reads the path back afterwards, never the file.
/// </summary>
internal sealed class WatchSetAsideSettingsHandler(DesktopSettingsSetAside setAside)
    : IStreamQueryHandler<WatchSetAsideSettings, string?>
{
    /// <inheritdoc />
    public IAsyncEnumerable<string?> Handle(WatchSetAsideSettings query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        Action? raised = null;
        return ChangesOf.WatchInForceAsync<string?>(
            changed => setAside.Changed += raised = () => changed(null),
            _ => setAside.Changed -= raised,
            _ => ValueTask.FromResult(setAside.Path),
            () => setAside.Path,
            cancellationToken);
    }
}
