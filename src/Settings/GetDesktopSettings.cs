using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>
/// Reads the settings the control center runs by — the settings file's contents,
/// or its defaults for what the file does not hold.
/// </summary>
public sealed record GetDesktopSettings : IQuery<DesktopSettings>;

// Reads the settings store, and has the state settle for it on what the file said
// — so a reader that arrives before the checkpoint does still finds what the file
// said rather than what the state defaulted to, without the checkpoint having to
// run on the control center's startup path.
internal sealed class GetDesktopSettingsHandler(
  IDesktopSettingsStore store,
  DesktopSettingsState state,
  IEnumerable<IDesktopSettingsSectionReading> sections) : IQueryHandler<GetDesktopSettings, DesktopSettings>
{
  public async Task<DesktopSettings> HandleAsync(GetDesktopSettings query, CancellationToken cancellationToken)
  {
    ArgumentNullException.ThrowIfNull(query);

    // Taken before the store read, so a save that completes during the await makes Read discard
    // this value.
    var savesWhenRead = state.Saves;
    var read = await store.ReadAsync(cancellationToken).ConfigureAwait(false);
    state.Read(read, savesWhenRead);

    // Each section settles its own state in turn. The result carries only the whole document, not
    // the sections.
    foreach (var section in sections)
      await section.ReadAsync(store, cancellationToken).ConfigureAwait(false);

    // State.Current rather than read: when a save won the race, the caller gets the saved value.
    return state.Current;
  }
}
