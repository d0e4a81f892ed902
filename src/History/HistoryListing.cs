using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalronor.Sdk.Desktop.History;

/// <summary>
/// A history's entries prepared to be shown: the current entries, how many the scan found
/// in all (a listing may keep fewer than that), and the entries grouped under the days they
/// ran in.
/// </summary>
public sealed record HistoryListing<T> {
  /// <summary>The entries themselves, most recent first; what <see cref="Days" /> holds.</summary>
  public required IReadOnlyList<HistoryEntry<T>> Entries { get; init; }
  /// <summary>How many entries the scan found in all; <see cref="Entries" /> may hold fewer.</summary>
  public int Found { get; init; }
  /// <summary>The entries grouped by the day they ran in, days most recent first.</summary>
  public required IReadOnlyList<HistoryListingDay<T>> Days { get; init; }
  /// <summary>The names, suffix and all, the scan moved aside as unreadable.</summary>
  public string SetAside { get; init; }
}

/// <summary>Where a <see cref="HistoryListingDay{T}" /> falls relative to today.</summary>
public enum HistoryDayKind {
  /// <summary>Today.</summary>
  Today,
  /// <summary>The day before today.</summary>
  Yesterday,
  /// <summary>Any other day.</summary>
  Earlier
}

/// <summary>One day's entries, most recent first.</summary>
public sealed record HistoryListingDay<T> {
  /// <summary>The day the entries ran in, in the local calendar.</summary>
  public required DateOnly Day { get; init; }
  /// <summary>Where <see cref="Day" /> falls relative to today.</summary>
  public required HistoryDayKind Kind { get; init; }
  /// <summary>The day's entries, most recent first.</summary>
  public required IReadOnlyList<HistoryEntry<T>> Entries { get; init; }

  // Grouping keeps the order of the entries within each day; the days are sorted most recent first.
  internal static IReadOnlyList<HistoryListingDay<T>> Of(IEnumerable<HistoryEntry<T>> entries, TimeProvider clock) {
    // Both today and each entry's day are read in the clock's own time zone, so they agree: with
    // the zone at UTC+2, an entry run at 23:30 UTC on the 4th falls on the 5th.
    DateOnly today = DateOnly.FromDateTime(clock.GetLocalNow().DateTime);
    // The kind is today's day number minus the entry's: 0 is Today, 1 is Yesterday, and anything
    // else is Earlier, including a negative gap from an entry dated after today.
    return new List<HistoryListingDay<T>>(
      from day in entries.GroupBy(entry => DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(entry.LastRun, clock.LocalTimeZone).DateTime)).OrderByDescending(day => day.Key)
      select new HistoryListingDay<T> { Day = day.Key, Kind = (today.DayNumber - day.Key.DayNumber) switch { 0 => HistoryDayKind.Today, 1 => HistoryDayKind.Yesterday, _ => HistoryDayKind.Earlier }, Entries = [.. day] }
    );
  }
}
