using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>
/// Saves the control center's settings — of whichever section the command was
/// added for — in the settings file.
/// </summary>
[NotCountedAsFeature]
public sealed record SaveDesktopSettingsSection<T>(T Value) : ICommand;

// Writes the section through the store and keeps what it wrote in the section's
// state — the write settles first, for the same reason the whole-document
// save's does.
internal sealed class SaveDesktopSettingsSectionHandler<T>(
  IDesktopSettingsStore store,
  IDesktopSettingsSection<T> section,
  DesktopSettingsSectionState<T> state) : ICommandHandler<SaveDesktopSettingsSection<T>>
{
  public async Task HandleAsync(SaveDesktopSettingsSection<T> command, CancellationToken cancellationToken)
  {
    ArgumentNullException.ThrowIfNull(command);
    // A null value throws before the store is touched.
    ArgumentNullException.ThrowIfNull(command.Value);

    await store.WriteSectionAsync(section, command.Value, cancellationToken).ConfigureAwait(false);
    // WriteSectionAsync returns nothing, so the state keeps command.Value itself. The write count
    // moves even when that value is unchanged.
    state.Kept(command.Value);
  }
}
