using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>
/// Reads one section of the control center's settings.
/// </summary>
public sealed record GetDesktopSettingsSection<T> : IQuery<T>;

// Reads a settings section's value, and has the state behind the section's
// registration settle for it on what the file said — so a reader that arrives
// before the checkpoint does still finds what the file said rather than what the
// state defaulted to, without the checkpoint having to run on the control
// center's startup path.
internal sealed class GetDesktopSettingsSectionHandler<T>(
  IDesktopSettingsStore store,
  DesktopSettingsSectionState<T> state) : IQueryHandler<GetDesktopSettingsSection<T>, T>
{
  public async Task<T> HandleAsync(GetDesktopSettingsSection<T> query, CancellationToken cancellationToken)
  {
    ArgumentNullException.ThrowIfNull(query);
    // The section state counts writes before it reads and returns its own Current. A save landing
    // during the read therefore wins over what this read found.
    return await state.ReadAsync(store, cancellationToken).ConfigureAwait(false);
  }
}
