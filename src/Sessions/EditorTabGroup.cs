using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalronor.Sdk.Desktop.Sessions;

/// <summary>
/// A tab group: a handful of tabs and which one is selected, with no framework attached.
/// </summary>
public sealed class EditorTabGroup<TTab> : IEquatable<EditorTabGroup<TTab>>
  where TTab : class, IEditorSessionTab
{
  /// <summary>A group with nothing opened.</summary>
  public static EditorTabGroup<TTab> Empty { get; } = new([], null);

  /// <summary>
  /// Private, so every group comes from Of, Opened or Closed, which keep keys unique and Selected
  /// either null or naming a tab.
  /// </summary>
  EditorTabGroup(IReadOnlyList<TTab> tabs, string? selected)
  {
    Tabs = tabs;
    Selected = selected;
  }

  /// <summary>The tabs, oldest first.</summary>
  public IReadOnlyList<TTab> Tabs { get; }

  /// <summary>The selected tab's key, or null when nothing is open.</summary>
  public string? Selected { get; }

  /// <summary>The group holding <paramref name="tabs"/>, with <paramref name="selected"/> marked; a key that names no tab selects the first.</summary>
  public static EditorTabGroup<TTab> Of(IEnumerable<TTab> tabs, string? selected)
  {
    ArgumentNullException.ThrowIfNull(tabs);

    var kept = new List<TTab>();
    var taken = new HashSet<string>(StringComparer.Ordinal);
    foreach (var tab in tabs)
    {
      // A null tab or a null key fails the whole call instead of being skipped.
      if (tab?.Key is null)
      {
        throw new ArgumentException("A tab is null, or has no key.", nameof(tabs));
      }
      // The first tab with a given key wins and later duplicates are dropped without notice; keys
      // compare ordinally, so "a" and "A" are distinct.
      if (taken.Add(tab.Key)) { kept.Add(tab); }
    }

    return Selecting(kept, selected);
  }

  /// <summary>The position of the tab keyed <paramref name="key"/>, or -1.</summary>
  public int IndexOf(string key)
  {
    for (var at = 0; at < Tabs.Count; at++)
    {
      if (string.Equals(Tabs[at].Key, key, StringComparison.Ordinal)) { return at; }
    }
    return -1;
  }

  /// <summary>The group with <paramref name="tab"/> added at the end, or merely selected when one with its key already exists.</summary>
  public EditorTabGroup<TTab> Opened(TTab tab)
  {
    ArgumentNullException.ThrowIfNull(tab);

    // When the key is already present, the existing tab object stays and the one passed in is
    // discarded.
    return IndexOf(tab.Key) >= 0
      ? new EditorTabGroup<TTab>(Tabs, tab.Key)
      : new EditorTabGroup<TTab>([.. Tabs, tab], tab.Key);
  }

  /// <summary>The group without the tab keyed <paramref name="key"/>; an unknown key leaves the group as it is.</summary>
  /// <remarks>
  /// Selection follows the closing tab: nothing left is selected when its tab goes, and the tab that
  /// slides into the closed one's place is selected otherwise (the last tab when that was the last tab).
  /// A tab that is not selected keeps its selection.
  /// </remarks>
  public EditorTabGroup<TTab> Closed(string key)
  {
    var at = IndexOf(key);
    if (at < 0) { return this; }

    var remaining = Tabs.Where((_, index) => index != at).ToList();
    // For example, tabs A, B, C with C selected: closing C leaves A, B and selects index Min(2, 1)
    // = 1, which is B.
    var selected = !string.Equals(Selected, key, StringComparison.Ordinal)
      ? Selected
      : remaining.Count == 0 ? null : remaining[Math.Min(at, remaining.Count - 1)].Key;

    return new EditorTabGroup<TTab>(remaining, selected);
  }

  /// <inheritdoc />
  public bool Equals(EditorTabGroup<TTab>? other) =>
    other is not null
    && string.Equals(Selected, other.Selected, StringComparison.Ordinal)
    && Tabs.SequenceEqual(other.Tabs);

  /// <inheritdoc />
  public override bool Equals(object? obj) => Equals(obj as EditorTabGroup<TTab>);

  /// <inheritdoc />
  public override int GetHashCode()
  {
    var hash = new HashCode();
    hash.Add(Selected, StringComparer.Ordinal);
    // Tabs use their default equality here, matching the SequenceEqual in Equals.
    foreach (var tab in Tabs) { hash.Add(tab); }
    return hash.ToHashCode();
  }

  static EditorTabGroup<TTab> Selecting(IReadOnlyList<TTab> tabs, string? selected)
  {
    // An empty list always yields the shared Empty, so a requested selection is ignored.
    if (tabs.Count == 0) { return Empty; }

    // A null or unknown key falls back to the first tab.
    var key = selected is not null && tabs.Any(tab => string.Equals(tab.Key, selected, StringComparison.Ordinal))
      ? selected
      : tabs[0].Key;

    return new EditorTabGroup<TTab>(tabs, key);
  }
}
