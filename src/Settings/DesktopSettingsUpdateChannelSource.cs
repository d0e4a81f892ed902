using Jalronor.Sdk.Desktop.Updates;

namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>
/// The update checker's channel read from the settings file — the desktop's
/// implementation of the seam the SDK's update checker reads its channel through,
/// reading the file rather than the settings contract so a manual check made
/// before the startup check has run still hears the channel the user chose, not
/// the one the file defaulted to.
/// </summary>
public sealed class DesktopSettingsUpdateChannelSource : IDesktopUpdateChannelSource
{
  private readonly IDesktopSettingsStore _store;

  public DesktopSettingsUpdateChannelSource(IDesktopSettingsStore store)
  {
    ArgumentNullException.ThrowIfNull(store);
    _store = store;
  }

  public async ValueTask<DesktopUpdateChannel> ReadAsync(CancellationToken cancellationToken)
  {
    // Read from the store on every call, not from DesktopSettingsState, so the result does not
    // depend on whether a query has settled the state yet.
    var settings = await _store.ReadAsync(cancellationToken).ConfigureAwait(false);
    return settings.UpdateChannel;
  }
}
