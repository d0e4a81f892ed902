using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>
/// Stores the control center's settings in the settings file.
/// </summary>
public sealed record SaveDesktopSettings(DesktopSettings Settings) : ICommand;

// Writes the settings store, and only once the store has taken the write: a save
// that succeeds keeps what it wrote, while one that fails leaves the state on
// what it held, for the exception to reach whatever sent the command.
internal sealed class SaveDesktopSettingsHandler(IDesktopSettingsStore store, DesktopSettingsState state)
  : ICommandHandler<SaveDesktopSettings>
{
  public async Task HandleAsync(SaveDesktopSettings command, CancellationToken cancellationToken)
  {
    ArgumentNullException.ThrowIfNull(command);
    ArgumentNullException.ThrowIfNull(command.Settings, nameof(command.Settings));

    // The change ignores what the store holds, so the whole document is replaced, not merged field
    // by field.
    var saved = await store
      .UpdateAsync(_ => command.Settings, cancellationToken)
      .ConfigureAwait(false);

    // Kept counts as a write even when saved equals Current, discarding any read begun before this
    // save.
    state.Kept(saved);
  }
}
