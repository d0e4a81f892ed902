namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>
/// What the control center's settings are right now: registered on the settings
/// contract once at startup, so a shell can read the settings last kept — and
/// see when they are read fresh — without going through a reading query.
/// </summary>
public sealed class DesktopSettingsState
{
  private readonly Lock _gate = new();
  private long _saves;

  /// <summary>
  /// Raised, outside the lock, when a settings value other than the one in place
  /// is kept.
  /// </summary>
  public event Action<DesktopSettings>? Changed;

  /// <summary>
  /// The settings as last read or kept: <see cref="DesktopSettings.Default"/>
  /// until one has been.
  /// </summary>
  public DesktopSettings Current { get; private set; } = DesktopSettings.Default;

  // How many writes have landed so far. A read keeps its value only while it sees
  // the same number again when it comes to install the one it read.
  internal long Saves
  {
    get
    {
      lock (_gate)
        return _saves;
    }
  }

  internal void Kept(DesktopSettings settings) => Update(settings, null);

  /// <summary>
  /// savesWhenRead must be taken from Saves before the store read starts. If it is taken after, a
  /// save landing during that read goes unseen, and the stale value overwrites it.
  /// </summary>
  internal void Read(DesktopSettings settings, long savesWhenRead) => Update(settings, savesWhenRead);

  // Keeps a value when nothing has written since the read it came from was taken
  // — or, with no count to measure, always, counting the write. Equal values do
  // not notify, and neither does a value that was superseded before the
  // notification went out: subscribers see the last value that is current, not
  // every one that once was.
  private void Update(DesktopSettings settings, long? savesWhenRead)
  {
    ArgumentNullException.ThrowIfNull(settings);
    lock (_gate)
    {
      // A save counts even when its value equals Current, so a read begun before it cannot install
      // the older value.
      if (savesWhenRead is null)
        _saves++;
      else if (savesWhenRead != _saves)
        return;

      if (settings == Current)
        return;

      Current = settings;
    }

    // With two updates racing, a handler can receive a value that a later update has already
    // replaced by the time it runs.
    Changed?.Invoke(settings);
  }
}
