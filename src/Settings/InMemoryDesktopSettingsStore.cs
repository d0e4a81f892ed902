namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>
/// The desktop settings held in memory instead of a settings file — what a
/// control center whose host has no settings file to attach to settles for, so
/// the settings queries and commands keep working for that run without one. A
/// real desktop shell attaches a store that persists to the host's settings file.
/// </summary>
internal sealed class InMemoryDesktopSettingsStore : IDesktopSettingsStore
{
  private readonly Lock _gate = new();
  /// <summary>
  /// Keys ignore case: section names differing only in case share one value.
  /// </summary>
  private readonly Dictionary<string, object> _sections = new(StringComparer.OrdinalIgnoreCase);
  private DesktopSettings _settings = DesktopSettings.Default;

  public ValueTask<DesktopSettings> ReadAsync(CancellationToken cancellationToken)
  {
    cancellationToken.ThrowIfCancellationRequested();

    lock (_gate)
      return ValueTask.FromResult(_settings);
  }

  public ValueTask<DesktopSettings> UpdateAsync(
    Func<DesktopSettings, DesktopSettings> change,
    CancellationToken cancellationToken)
  {
    ArgumentNullException.ThrowIfNull(change);
    cancellationToken.ThrowIfCancellationRequested();

    lock (_gate)
    {
      // change runs under the lock, so concurrent updates apply one after another, each seeing the
      // last result. Every other call on this store waits for it.
      var updated = change(_settings);
      // A null result throws before _settings is replaced, so the store keeps its last value.
      ArgumentNullException.ThrowIfNull(updated, nameof(change));
      _settings = updated;
      return ValueTask.FromResult(updated);
    }
  }

  // A section this store has not been asked to write yet is its default.
  public ValueTask<T> ReadSectionAsync<T>(IDesktopSettingsSection<T> section, CancellationToken cancellationToken)
  {
    ArgumentNullException.ThrowIfNull(section);
    cancellationToken.ThrowIfCancellationRequested();

    lock (_gate)
      return ValueTask.FromResult(_sections.TryGetValue(section.Name, out var value) && value is T written ? written : section.Default);
  }

  public ValueTask WriteSectionAsync<T>(IDesktopSettingsSection<T> section, T value, CancellationToken cancellationToken)
  {
    ArgumentNullException.ThrowIfNull(section);
    ArgumentNullException.ThrowIfNull(value);
    cancellationToken.ThrowIfCancellationRequested();

    lock (_gate)
      _sections[section.Name] = value;

    return ValueTask.CompletedTask;
  }
}
