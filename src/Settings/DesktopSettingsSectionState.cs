namespace Jalronor.Sdk.Desktop.Settings;

// One section's current value, read from the store or kept after a save. The
// value and the write count change together under _gate, and the Changed event is
// raised once that lock is released, the way the desktop settings state does.
public sealed class DesktopSettingsSectionState<T> : IDesktopSettingsSectionReading
{
  private readonly Lock _gate = new();

  // The section as the store sees it: its JSON holds this value under this name.
  private readonly IDesktopSettingsSection<T> _section;

  // How many writes have landed through this state. A read keeps its value only
  // while it sees the same number again when it comes to install the value it
  // read — a write that landed in between decides the section.
  private long _saves;

  internal DesktopSettingsSectionState(IDesktopSettingsSection<T> section)
  {
    ArgumentNullException.ThrowIfNull(section);
    _section = section;
    Current = section.Default;
  }

  public event Action<T>? Changed;

  public T Current { get; private set; }

  async ValueTask IDesktopSettingsSectionReading.ReadAsync(
    IDesktopSettingsStore store,
    CancellationToken cancellationToken)
  {
    await ReadAsync(store, cancellationToken).ConfigureAwait(false);
  }

  internal async ValueTask<T> ReadAsync(IDesktopSettingsStore store, CancellationToken cancellationToken)
  {
    // The count is taken before the store is read. A save that lands during the await moves it,
    // and Update then drops this read's stale value.
    long savesWhenRead;
    lock (_gate)
      savesWhenRead = _saves;

    var value = await store.ReadSectionAsync(_section, cancellationToken).ConfigureAwait(false);
    Update(value, savesWhenRead);
    // Returns Current rather than value, so when a save won the race the caller gets what that
    // save kept.
    return Current;
  }

  // A save puts what it wrote in place and counts as a write.
  internal void Kept(T value) => Update(value, null);

  // Keeps a value when nothing has written since the store was read — or, with no
  // count to measure, always, counting the write. Equal values do not notify, and
  // neither does a value that was superseded before the notification went out:
  // subscribers see the last value that is current, not every one that once was.
  private void Update(T value, long? savesWhenRead)
  {
    // A null value throws before the count moves, so a rejected value does not spoil a read in
    // flight.
    ArgumentNullException.ThrowIfNull(value);
    lock (_gate)
    {
      // A save always counts, even when its value equals Current, so any read begun before it is
      // discarded.
      if (savesWhenRead is null)
        _saves++;
      else if (savesWhenRead != _saves)
        return;

      if (EqualityComparer<T>.Default.Equals(value, Current))
        return;

      Current = value;
    }

    // Raised outside _gate, so a handler that reads Current or saves again does not run under the
    // lock.
    Changed?.Invoke(value);
  }
}
