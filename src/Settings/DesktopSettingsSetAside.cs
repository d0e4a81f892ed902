namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>
/// Holds the path of a settings file that was set aside, so a shell can offer to
/// discard it until the notice is dismissed.
/// </summary>
public sealed class DesktopSettingsSetAside
{
  private readonly Lock _gate = new();
  private string? _path;

  /// <summary>
  /// Raised, outside the lock, when a settings file is set aside or the notice of
  /// one is dismissed. A shell can show it rather than polling for it.
  /// </summary>
  public event Action? Changed;

  /// <summary>
  /// The settings file that was set aside; null when none was, or after
  /// <see cref="Dismiss"/> has dropped the notice.
  /// </summary>
  public string? Path
  {
    get
    {
      lock (_gate)
        return _path;
    }
  }

  /// <summary>
  /// Records the file <see cref="Path"/> reports, and raises <see cref="Changed"/>
  /// outside the lock.
  /// </summary>
  internal void Keep(string path)
  {
    // A null, empty or whitespace path throws here. A null Path therefore always means nothing is
    // set aside.
    ArgumentException.ThrowIfNullOrWhiteSpace(path);
    lock (_gate)
      _path = path;
    // Raised on every Keep, even when the path is the one already held; only Dismiss checks first.
    Changed?.Invoke();
  }

  /// <summary>
  /// Drops the notice that a settings file was set aside. The <see cref="Changed"/>
  /// event is raised once, outside the lock — by whichever caller dismissed it —
  /// and not at all when there was nothing to dismiss.
  /// </summary>
  public void Dismiss()
  {
    lock (_gate)
    {
      // Never set, or already dismissed: a second Dismiss returns here without raising Changed.
      if (_path is null)
        return;

      _path = null;
    }

    Changed?.Invoke();
  }
}
