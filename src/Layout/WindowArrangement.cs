using System.Collections.Immutable;

namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>
/// <b>The saved arrangement of a screen's tool windows on the desktop.</b>
///
/// <para>
/// Every tool window's place is its <see cref="ToolWindowPosition"/>; the
/// window that is maximized, how the divider between a pair of same-sided
/// windows is shared, every custom column width and hidden column a grid was
/// left with, and the state of every open-or-closed surface, add up to the
/// arrangement. The record is immutable: the doing of an arranging makes a new
/// one through <see cref="MovedTo"/>, <see cref="Opened"/>, <see
/// cref="Hidden"/>, <see cref="SplitWith"/> and their kin, so a list of the
/// arrangement's changes over time is simply a list of arrangements, and
/// restoring an earlier one from it is an assignment.
/// </para>
///
/// <para>
/// Its whole life is a pure computation, so the doing and the undoing of an
/// arranging can be asserted without the jalronor behind them: which windows
/// sit on a side, where a dropped window goes, what the counterpart becomes
/// when a window is resized, how a full arrangement is put together and taken
/// apart.
/// </para>
/// </summary>
/// <remarks>
/// <para>
/// The record's <see cref="object.Equals(object?)"/> and <see
/// cref="object.GetHashCode"/> compare and hash the contents of its stored
/// maps — the default record equality on maps would compare references, which
/// would make “did this gesture change anything?” always true.
/// </para>
/// </remarks>
public sealed record WindowArrangement : IEquatable<WindowArrangement>
{
    /// <summary>The smallest share a split between a pair of same-sided tool windows may be given.</summary>
    public const double MinimumSplit = 0.2;

    /// <summary>The largest share a split between a pair of same-sided tool windows may be given.</summary>
    public const double MaximumSplit = 0.8;

    /// <summary>The share a split between a pair of same-sided tool windows is given until it is moved.</summary>
    public const double DefaultSplit = 0.5;

    /// <summary>The narrowest a <see cref="Columns">custom column width</see> may be.</summary>
    public const int MinimumColumnWidth = 60;

    /// <summary>The widest a <see cref="Columns">custom column width</see> may be.</summary>
    public const int MaximumColumnWidth = 1200;

    /// <summary>
    /// The most grids' custom widths and hidden columns a single arrangement
    /// keeps — beyond which the grids used longest ago are let go.
    /// </summary>
    public const int MaximumTables = 200;

    /// <summary>
    /// Arrangements start empty here and are filled only through Of and the change methods.
    /// </summary>
    private WindowArrangement()
    {
    }

    /// <summary>The tool windows of the arrangement, by name, each at its place.</summary>
    public IReadOnlyDictionary<string, ToolWindowPosition> ToolWindows => Windows;

    /// <summary>The tool window maximized over the app's content, or null when none is.</summary>
    public string? Maximized
    {
        get; private init;
    }

    /// <summary>The share of a pair of same-sided tool windows' overlap the first of it holds, by its owner's name — a name without an entry holds <see cref="DefaultSplit"/>.</summary>
    public IReadOnlyDictionary<string, double> Splits => SplitShares;

    /// <summary>The width each of a grid's columns was left at, by the grid's name and then column name.</summary>
    public IReadOnlyDictionary<string, IReadOnlyDictionary<string, int>> Columns => Widths;

    /// <summary>The columns each grid has removed from its header, by the grid's name.</summary>
    public IReadOnlyDictionary<string, IReadOnlySet<string>> HiddenColumns => HiddenSets;

    /// <summary>The toggled panels and markers, by their names.</summary>
    public IReadOnlyDictionary<string, bool> Toggles => ToggleStates;

    /// <summary>The tables whose grids carry their own arrangement, most recently used last — the order the bound <see cref="MaximumTables"/> lets them go in.</summary>
    internal ImmutableList<string> TablesByUse { get; private init; }
        = ImmutableList<string>.Empty;

    /// <summary>
    /// All names are compared ordinally, so they are case-sensitive.
    /// </summary>
    private ImmutableDictionary<string, ToolWindowPosition> Windows { get; init; }
        = ImmutableDictionary.Create<string, ToolWindowPosition>(StringComparer.Ordinal);

    private ImmutableDictionary<string, double> SplitShares { get; init; }
        = ImmutableDictionary.Create<string, double>(StringComparer.Ordinal);

    private ImmutableDictionary<string, IReadOnlyDictionary<string, int>> Widths { get; init; }
        = ImmutableDictionary.Create<string, IReadOnlyDictionary<string, int>>(StringComparer.Ordinal);

    private ImmutableDictionary<string, IReadOnlySet<string>> HiddenSets { get; init; }
        = ImmutableDictionary.Create<string, IReadOnlySet<string>>(StringComparer.Ordinal);

    private ImmutableDictionary<string, bool> ToggleStates { get; init; }
        = ImmutableDictionary.Create<string, bool>(StringComparer.Ordinal);

    /// <summary>The toggles whose states a default arrangement resets, see <see cref="AsDefaultAfter"/>.</summary>
    internal ImmutableHashSet<string> ScopedToggles { get; init; }
        = ImmutableHashSet.Create<string>(StringComparer.Ordinal);

    /// <summary>The place the named tool window sits at — its side, its order among its side's windows, whether it holds space and which share of a side it takes, and the state its mode puts it in.</summary>
    /// <exception cref="ArgumentNullException"><paramref name="name"/> is null.</exception>
    /// <exception cref="ArgumentException">No tool window of this name has been declared in the arrangement.</exception>
    public ToolWindowPosition PositionOf(string name)
    {
        ArgumentNullException.ThrowIfNull(name);
        // Only declared names resolve, and undeclared ones throw instead of yielding a default
        // position.
        return Windows.TryGetValue(name, out var position)
            ? position : throw new ArgumentException($"No tool window named '{name}' was declared.", nameof(name));
    }

    /// <summary>The share of the pair's overlap the named tool window holds — <see cref="DefaultSplit"/> when the viewer has not held to it.</summary>
    /// <exception cref="ArgumentNullException"><paramref name="name"/> is null.</exception>
    public double SplitOf(string name)
    {
        ArgumentNullException.ThrowIfNull(name);
        // A name never given a split holds the default share.
        return SplitShares.TryGetValue(name, out var share) ? share : DefaultSplit;
    }

    /// <summary>The width the column was left at in the named grid, or null while the column still shows at the screen's standard width.</summary>
    /// <exception cref="ArgumentNullException"><paramref name="table"/> or <paramref name="column"/> is null.</exception>
    public int? ColumnWidthOf(string table, string column)
    {
        ArgumentNullException.ThrowIfNull(table);
        ArgumentNullException.ThrowIfNull(column);
        return Widths.TryGetValue(table, out var columns) && columns.TryGetValue(column, out var width)
            ? width : null;
    }

    /// <summary>True when the column is removed from the named grid's header.</summary>
    /// <exception cref="ArgumentNullException"><paramref name="table"/> or <paramref name="column"/> is null.</exception>
    public bool IsColumnHidden(string table, string column)
    {
        ArgumentNullException.ThrowIfNull(table);
        ArgumentNullException.ThrowIfNull(column);
        return HiddenSets.TryGetValue(table, out var columns) && columns.Contains(column);
    }

    /// <summary>True when the named panel or marker is on.</summary>
    /// <exception cref="ArgumentNullException"><paramref name="name"/> is null.</exception>
    public bool IsOn(string name)
    {
        ArgumentNullException.ThrowIfNull(name);
        // A toggle never set reads as off.
        return ToggleStates.GetValueOrDefault(name);
    }

    /// <summary>Sits the named tool window at its order among <paramref name="side"/>'s tool windows, off any split it shared, a floating window becoming <see cref="ToolWindowMode.Docked"/>, and no longer maximized.</summary>
    /// <remarks>
    /// <para>
    /// A size the window had cannot serve across the axis it sits along. So
    /// when the move carries it from one axis to the other, its size becomes
    /// the one it had on the other axis — or the side's default — lifted to
    /// the side's floor, and its old size carries over as the other axis's.
    /// </para>
    /// </remarks>
    /// <exception cref="ArgumentNullException"><paramref name="name"/> is null.</exception>
    /// <exception cref="ArgumentException">No tool window of this name has been declared in the arrangement.</exception>
    public WindowArrangement MovedTo(string name, ToolWindowSide side, int order)
    {
        var position = PositionOf(name);
        // Example: a left window of size 300 with 200 remembered for the other axis, moved under,
        // takes max(200, floor under) and remembers 300.
        var turned = !AcrossTheAxis(position, side) ? position : position with
        {
            Size = Math.Max(position.OtherAxisSize ?? ToolWindowSizing.DefaultSizeOn(side), ToolWindowSizing.MinimumOn(side)),
            OtherAxisSize = position.Size,
        };
        // Moving always leaves any split. A floating window lands docked, and any other mode is
        // kept.
        var moved = turned with { Side = side, Share = null, Mode = position.Mode == ToolWindowMode.Floating ? ToolWindowMode.Docked : position.Mode };
        // Orders are settled first. Then a window left alone on a side, old or new, loses a share
        // that no longer splits anything.
        var windows = EndLoneSplits(Ordered(Windows.SetItem(name, moved), name, side, order));
        var changed = this with
        {
            Windows = windows,
            Maximized = Maximized == name ? null : Maximized,
        };
        // Opening again goes through Opened, so a docked window hides the other open docked
        // windows of its new side.
        return moved.IsOpen ? changed.Opened(name) : changed;
    }

    /// <summary>
    /// Shows the named tool window again and hides what that would leave
    /// conflicting: a docked window opened on a side hides the side's other
    /// open docked windows, since only one window per side holds space at a
    /// time, unless the two pair up as a split — both bear a split share — in
    /// which case both stay up.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="name"/> is null.</exception>
    /// <exception cref="ArgumentException">No tool window of this name has been declared in the arrangement.</exception>
    public WindowArrangement Opened(string name)
    {
        var position = PositionOf(name) with { IsOpen = true };
        var windows = Windows.SetItem(name, position);
        if (position.Mode == ToolWindowMode.Docked)
        {
            // This reads the map from before the change, so the opened window's own state is never
            // mistaken for one of the others.
            foreach (var (window, other) in Windows)
            {
                // The window is kept up only when both it and the opened window carry a share, so
                // they read as members of one split.
                if (window != name && IsDockedOpenOn(other, position.Side)
                    && !(position.Share != null && other.Share != null))
                {
                    windows = windows.SetItem(window, other with { IsOpen = false });
                }
            }
        }
        // If hiding took down the maximized window, it stops being maximized here.
        return WithWindows(windows);
    }

    /// <summary>Hides the named tool window. Its arrangement is kept behind it:
    /// shown again it returns as it was left.</summary>
    /// <exception cref="ArgumentNullException"><paramref name="name"/> is null.</exception>
    /// <exception cref="ArgumentException">No tool window of this name has been declared in the arrangement.</exception>
    public WindowArrangement Hidden(string name)
        => WithWindows(Windows.SetItem(name, PositionOf(name) with { IsOpen = false }));

    /// <summary>Makes the named tool window split <paramref name="other"/>'s
    /// side with it: moved next to it at its size, and every window of the
    /// pair docked, open and given an equal share, the side's other open
    /// docked windows hidden.</summary>
    /// <exception cref="ArgumentNullException"><paramref name="name"/> or <paramref name="other"/> is null.</exception>
    /// <exception cref="ArgumentException">No tool window of either name has been declared in the arrangement, or the two names are the same.</exception>
    public WindowArrangement SplitWith(string name, string other)
    {
        var position = PositionOf(name);
        var counterpart = PositionOf(other);
        // This runs after both lookups, so an undeclared name is reported first even when the two
        // names are equal.
        if (name == other)
        {
            throw new ArgumentException("A tool window does not split its side with itself.", nameof(other));
        }

        var side = counterpart.Side;
        // The slot right after other, counted among the side's windows without name. With A, B, C
        // in order, splitting X with B counts only A before B, so X is inserted at 2, after B.
        var before = OnSide(Windows, side, name).TakeWhile(window => window != other).Count() + 1;
        var windows = Windows.SetItem(name, position with
        {
            Side = side,
            Size = counterpart.Size,
            OtherAxisSize = AcrossTheAxis(position, side) ? position.Size : position.OtherAxisSize,
            Mode = ToolWindowMode.Docked,
            Share = null,
        });
        windows = Ordered(windows, name, side, before);
        // The pair is other and name alone, each with a share of 1/2. The side's other windows
        // keep their state, save that the open docked ones are hidden.
        var pair = new[] { other, name }.ToHashSet(StringComparer.Ordinal);
        var share = 1.0 / pair.Count;
        foreach (var (window, state) in windows)
        {
            if (pair.Contains(window))
            {
                windows = windows.SetItem(window, state with { IsOpen = true, Mode = ToolWindowMode.Docked, Share = share });
            }
            else if (IsDockedOpenOn(state, side))
            {
                windows = windows.SetItem(window, state with { IsOpen = false });
            }
        }
        return WithWindows(EndLoneSplits(windows));
    }

    /// <summary>
    /// The size resized to, clamped to the tool window's floor to keep its
    /// content from being cut off — and, for a docked window in a split, the
    /// other docked split windows of its side resized with it.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="name"/> is null.</exception>
    /// <exception cref="ArgumentException">No tool window of this name has been declared in the arrangement.</exception>
    public WindowArrangement Resized(string name, int size)
    {
        var position = PositionOf(name);
        // Only the floor is applied here. The ceiling an area allows is applied by FittedWithin.
        var clamped = Math.Max(size, ToolWindowSizing.MinimumOn(position.Side));
        var windows = Windows.SetItem(name, position with { Size = clamped });
        if (position.Mode == ToolWindowMode.Docked)
        {
            if (position.Share != null)
            {
                // Split windows on one side share the side's depth, so each docked window with a
                // share takes the same size.
                foreach (var (window, other) in Windows.Where(window => window.Key != name && window.Value.Side == position.Side && window.Value.Mode == ToolWindowMode.Docked))
                {
                    if (other.Share != null)
                    {
                        windows = windows.SetItem(window, other with { Size = clamped });
                    }
                }
            }
        }
        return WithWindows(windows);
    }

    /// <summary>
    /// Puts the named tool window in the viewer-chosen <paramref name="mode"/>:
    /// <see cref="ToolWindowMode.Docked"/> docks it on its side, and <see
    /// cref="ToolWindowMode.Floating"/> floats it over the content, off the
    /// split it belonged to and no longer maximized. It is opened either way.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="name"/> is null.</exception>
    /// <exception cref="ArgumentException">No tool window of this name has been declared in the arrangement.</exception>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="mode"/> is not a named mode.</exception>
    public WindowArrangement InMode(string name, ToolWindowMode mode)
    {
        // The mode is checked before the name, so an undefined mode is reported even for an
        // undeclared window.
        if (!Enum.IsDefined(mode))
        {
            throw new ArgumentOutOfRangeException(nameof(mode), mode, "The mode is none of the modes.");
        }
        var position = PositionOf(name);
        var docking = mode == ToolWindowMode.Docked;
        var changed = this with
        {
            Windows = EndLoneSplits(Windows.SetItem(name, position with { Mode = mode, Share = docking ? position.Share : null })),
            Maximized = !docking && Maximized == name ? null : Maximized,
        };
        // Opening last applies the side's one-open-docked-window rule to a docked result.
        return changed.Opened(name);
    }

    /// <summary>
    /// Puts the named tool window in <see cref="ToolWindowMode.Floating"/> over
    /// the content at the given <paramref name="bounds"/>, kept within the area
    /// <paramref name="areaWidth"/> by <paramref name="areaHeight"/>.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="name"/> or <paramref name="bounds"/> is null.</exception>
    /// <exception cref="ArgumentException">No tool window of this name has been declared in the arrangement.</exception>
    public WindowArrangement FloatingAt(string name, ToolWindowBounds bounds, int areaWidth, int areaHeight)
    {
        ArgumentNullException.ThrowIfNull(bounds);
        var position = PositionOf(name);
        // Bounds are stored before the mode change, so InMode carries them into the floating
        // window.
        var placed = Windows.SetItem(name, position with { Bounds = bounds.Within(areaWidth, areaHeight) });
        return WithWindows(placed).InMode(name, ToolWindowMode.Floating);
    }

    /// <summary>Puts the named tool window in <see cref="ToolWindowMode.Docked"/>.</summary>
    /// <exception cref="ArgumentNullException"><paramref name="name"/> is null.</exception>
    /// <exception cref="ArgumentException">No tool window of this name has been declared in the arrangement.</exception>
    public WindowArrangement Docked(string name) => InMode(name, ToolWindowMode.Docked);

    /// <summary>
    /// Opens the named tool window and maximizes it over the content — or,
    /// with <c>null</c>, maximizes none.
    /// </summary>
    public WindowArrangement WithMaximized(string? name)
        => name is null ? this with { Maximized = null } : Opened(name) with { Maximized = name };

    /// <summary>Sets the share the named tool window holds of its pair, clamped into <see cref="MinimumSplit"/> through <see cref="MaximumSplit"/>, a share that is not a number becoming <see cref="DefaultSplit"/>.</summary>
    /// <exception cref="ArgumentException"><paramref name="name"/> is empty or whitespace.</exception>
    public WindowArrangement WithSplit(string name, double share)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        return this with { SplitShares = SplitShares.SetItem(name, SplitWithin(share)) };
    }

    /// <summary>Leaves the named grid's column at the given width, clamped into <see cref="MinimumColumnWidth"/> through <see cref="MaximumColumnWidth"/>.</summary>
    /// <exception cref="ArgumentException"><paramref name="table"/> or <paramref name="column"/> is empty or whitespace.</exception>
    public WindowArrangement WithColumnWidth(string table, string column, int width)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(table);
        ArgumentException.ThrowIfNullOrWhiteSpace(column);
        // The stored map is exposed as read-only, so it is copied into an immutable one before a
        // width can be set. Column names are compared ordinally.
        var columns = Widths.TryGetValue(table, out var existing) ? existing.ToImmutableDictionary(StringComparer.Ordinal) : ImmutableDictionary.Create<string, int>(StringComparer.Ordinal);
        return (this with { Widths = Widths.SetItem(table, columns.SetItem(column, ColumnWidthWithin(width))) }).Used(table);
    }

    /// <summary>Takes the named column out of (or back into) the named grid's header.</summary>
    /// <exception cref="ArgumentException"><paramref name="table"/> or <paramref name="column"/> is empty or whitespace.</exception>
    public WindowArrangement WithColumnHidden(string table, string column, bool hidden)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(table);
        ArgumentException.ThrowIfNullOrWhiteSpace(column);
        // Hidden columns are kept in ordinal sorted order.
        var columns = HiddenSets.TryGetValue(table, out var existing) ? existing.ToImmutableSortedSet(StringComparer.Ordinal) : ImmutableSortedSet.Create<string>(StringComparer.Ordinal);
        columns = hidden ? columns.Add(column) : columns.Remove(column);
        // An emptied set removes the table's entry, so a grid with every column shown again equals
        // one that never hid any.
        return (this with { HiddenSets = columns.IsEmpty ? HiddenSets.Remove(table) : HiddenSets.SetItem(table, columns) }).Used(table);
    }

    /// <summary>Sets the named panel or marker to the given state.</summary>
    /// <exception cref="ArgumentException"><paramref name="name"/> is empty or whitespace.</exception>
    public WindowArrangement WithToggle(string name, bool on)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        return this with { ToggleStates = ToggleStates.SetItem(name, on) };
    }

    /// <summary>
    /// Fits every tool window into an area <paramref name="areaWidth"/> by
    /// <paramref name="areaHeight"/>: its size clamped into the limits its side
    /// allows there, its floating bounds kept within the area, and a floating
    /// window without bounds centred in it.
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="areaWidth"/> or <paramref name="areaHeight"/> is negative.</exception>
    public WindowArrangement FittedWithin(int areaWidth, int areaHeight)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(areaWidth);
        ArgumentOutOfRangeException.ThrowIfNegative(areaHeight);
        var windows = Windows;
        foreach (var (name, position) in Windows)
        {
            var side = position.Side;
            // Sides counted as under measure their size against the area's height, and the others
            // against its width.
            var limits = ToolWindowSizing.LimitsWithin(side, ToolWindowSizing.IsUnder(side) ? areaHeight : areaWidth, ToolWindowSizing.MinimumOn(side), ToolWindowSizing.EditorMinimumOn(side));
            var size = Math.Clamp(position.Size, limits.Minimum, limits.Maximum);
            // A docked window without bounds keeps none. Only a floating one is given centred
            // bounds.
            var bounds = position.Bounds?.Within(areaWidth, areaHeight)
                ?? (position.Mode == ToolWindowMode.Floating ? ToolWindowBounds.CentredIn(areaWidth, areaHeight) : null);
            // Any bounds instance other than the stored one counts as a change and is written
            // back.
            if (size != position.Size || !ReferenceEquals(bounds, position.Bounds))
            {
                windows = windows.SetItem(name, position with { Size = size, Bounds = bounds });
            }
        }
        // Unchanged windows are never re-set, so the map stays the same instance and this
        // arrangement is returned as it was.
        return windows == Windows ? this : this with { Windows = windows };
    }

    /// <summary>
    /// The arrangement carried over onto the declared one: only the declared
    /// tool windows are kept, each at its remembered position or else its
    /// declared one; the maximized window stays maximized while it is still
    /// there and open; the declared splits and toggles are overlaid by the
    /// remembered ones; and the scoped toggles are the declared ones.
    /// </summary>
    internal WindowArrangement ConformedTo(WindowArrangement declared)
    {
        // Keys come only from the declared arrangement, so remembered windows that are no longer
        // declared are dropped.
        var windows = declared.Windows.ToImmutableDictionary(
            window => window.Key,
            window => Windows.TryGetValue(window.Key, out var position) ? position : window.Value,
            StringComparer.Ordinal);
        return this with
        {
            Windows = windows,
            Maximized = Maximized != null && windows.TryGetValue(Maximized, out var held) && held.IsOpen ? Maximized : null,
            SplitShares = declared.SplitShares.SetItems(SplitShares),
            ToggleStates = declared.ToggleStates.SetItems(ToggleStates),
            ScopedToggles = declared.ScopedToggles,
        };
    }

    /// <summary>
    /// The arrangement with its toggles' resting states taken from another:
    /// every toggle the other scopes is reset to its state there, or removed
    /// when the other holds none for it.
    /// </summary>
    internal WindowArrangement AsDefaultAfter(WindowArrangement @default)
    {
        var toggles = ToggleStates;
        foreach (var name in @default.ScopedToggles)
        {
            toggles = @default.ToggleStates.TryGetValue(name, out var on)
                ? toggles.SetItem(name, on) : toggles.Remove(name);
        }
        // This is returned untouched when neither the toggles nor the scope changed.
        return toggles == ToggleStates && ScopedToggles.SetEquals(@default.ScopedToggles) ? this
            : this with { ToggleStates = toggles, ScopedToggles = @default.ScopedToggles };
    }

    /// <summary>True when moving the position to the side carries it from one axis to the other.</summary>
    private static bool AcrossTheAxis(ToolWindowPosition position, ToolWindowSide side)
        => ToolWindowSizing.IsUnder(position.Side) != ToolWindowSizing.IsUnder(side);

    /// <summary>The least a window on the side may be along the axis its size does not measure.</summary>
    private static int OtherAxisMinimumOn(ToolWindowSide side) => ToolWindowSizing.IsUnder(side)
        ? ToolWindowSizing.MinimumWidth : ToolWindowSizing.MinimumHeight;

    /// <summary>True when the position is docked to the side and open.</summary>
    private static bool IsDockedOpenOn(ToolWindowPosition position, ToolWindowSide side)
        => position.IsOpen && position.Mode == ToolWindowMode.Docked && position.Side == side;

    /// <summary>The side's tool windows, in their order, with the one named skipped — its windows before the placement is settled.</summary>
    private static IEnumerable<string> OnSide(ImmutableDictionary<string, ToolWindowPosition> windows, ToolWindowSide side, string except)
        => windows.Where(window => window.Key != except && window.Value.Side == side)
            .OrderBy(window => window.Value.Order)
            .ThenBy(window => window.Key, StringComparer.Ordinal)
            .Select(window => window.Key);

    /// <summary>Settles each side's orders: the named window takes the given place on its side, and the side's windows are numbered along the side, those alike in their order taken by name.</summary>
    private static ImmutableDictionary<string, ToolWindowPosition> Ordered(
        ImmutableDictionary<string, ToolWindowPosition> windows,
        string name,
        ToolWindowSide side,
        int order)
    {
        // Every side is renumbered, not only the target, because the window may have left a gap on
        // its old side. Orders 0, 2 left behind become 0, 1.
        foreach (var onSide in Enum.GetValues<ToolWindowSide>())
        {
            // Windows with equal orders are taken in ordinal name order, so the numbering is the
            // same on every run.
            var stayers = OnSide(windows, onSide, name).ToList();
            if (onSide == side)
            {
                // Out-of-range orders are clamped. A negative order puts the window first, and
                // order 10 among three stayers puts it last, at 3.
                stayers.Insert(Math.Clamp(order, 0, stayers.Count), name);
            }
            for (var at = 0; at < stayers.Count; at++)
            {
                if (windows[stayers[at]].Order != at)
                {
                    windows = windows.SetItem(stayers[at], windows[stayers[at]] with { Order = at });
                }
            }
        }
        return windows;
    }

    /// <summary>A share alone on its side splits nothing: it is dropped.</summary>
    private static ImmutableDictionary<string, ToolWindowPosition> EndLoneSplits(
        ImmutableDictionary<string, ToolWindowPosition> windows)
    {
        foreach (var side in Enum.GetValues<ToolWindowSide>())
        {
            var onSide = windows.Where(window => window.Value.Side == side).ToList();
            // Every window on the side counts, open or hidden, docked or floating.
            if (onSide.Count == 1)
            {
                windows = windows.SetItem(onSide[0].Key, onSide[0].Value with { Share = null });
            }
        }
        return windows;
    }
    /// <summary>
    /// NaN becomes the default share. Infinities clamp to the nearest bound.
    /// </summary>
    private static double SplitWithin(double share)
        => double.IsNaN(share) ? DefaultSplit : Math.Clamp(share, MinimumSplit, MaximumSplit);

    /// <summary>Clamps a custom column width into <see cref="MinimumColumnWidth"/> through <see cref="MaximumColumnWidth"/>.</summary>
    private static int ColumnWidthWithin(int width) => Math.Clamp(width, MinimumColumnWidth, MaximumColumnWidth);

    /// <summary>True when the two maps hold the same entries, compared by their value's equality.</summary>
    private static bool Same<T>(ImmutableDictionary<string, T> one, ImmutableDictionary<string, T> other, IEqualityComparer<T> values)
        => one.Count == other.Count && one.All(entry => other.TryGetValue(entry.Key, out var counterpart) && values.Equals(entry.Value, counterpart));

    /// <summary>Marks the grid the most recently used of the arrangement's, letting the oldest go beyond <see cref="MaximumTables"/>.</summary>
    private WindowArrangement Used(string table)
    {
        // A table with neither widths nor hidden columns leaves the use list instead of moving to
        // its end.
        var onScreen = Widths.ContainsKey(table) || HiddenSets.ContainsKey(table);
        var byUse = TablesByUse.Remove(table, StringComparer.Ordinal);
        if (onScreen)
        {
            byUse = byUse.Add(table);
        }
        var widths = Widths;
        var hidden = HiddenSets;
        // Only a 201st table evicts anything, and it evicts the table at the front, the one used
        // longest ago. Its widths and hidden columns go with it.
        while (byUse.Count > MaximumTables)
        {
            widths = widths.Remove(byUse[0]);
            hidden = hidden.Remove(byUse[0]);
            byUse = byUse.RemoveAt(0);
        }
        return this with { TablesByUse = byUse, Widths = widths, HiddenSets = hidden };
    }

    /// <summary>A maximized window that is no longer open is no longer maximized: the invariant the arrangement holds whichever way a change left it.</summary>
    private WindowArrangement WithWindows(ImmutableDictionary<string, ToolWindowPosition> windows)
    {
        return this with { Windows = windows, Maximized = Maximized != null && windows[Maximized].IsOpen ? Maximized : null };
    }

    /// <summary>Two arrangements are equal when their every stored map compares equal, entry by entry on the values each surface keeps.</summary>
    public bool Equals(WindowArrangement? other)
        => other is not null
            && Maximized == other.Maximized
            && Same(Windows, other.Windows, EqualityComparer<ToolWindowPosition>.Default)
            && Same(SplitShares, other.SplitShares, EqualityComparer<double>.Default)
            && Same(ToggleStates, other.ToggleStates, EqualityComparer<bool>.Default)
            && Same(Widths, other.Widths, WidthsComparer.Instance)
            && Same(HiddenSets, other.HiddenSets, HiddenComparer.Instance);

    /// <summary>Hashes the maximized name and the stored maps' sizes together with the tool windows' entries, order-independent over them the way equality is.</summary>
    public override int GetHashCode()
    {
        // Equal arrangements hold equal maps, so the counts and the XOR of each window's hashed
        // entry match. XOR does not depend on the order the dictionary yields its entries. Widths,
        // hidden columns and splits enter only through their counts, which keeps the hash
        // consistent with Equals.
        var hash = HashCode.Combine(Maximized, Windows.Count, SplitShares.Count, ToggleStates.Count, Widths.Count, HiddenSets.Count);
        foreach (var (name, position) in Windows)
        {
            hash ^= HashCode.Combine(name, position);
        }
        return hash;
    }

    /// <summary>
    /// An arrangement put together directly from its parts, every size lifted
    /// to its floor, every split clamped, and the maximized window kept only
    /// when it is declared and open.
    /// </summary>
    /// <returns>The arrangement.</returns>
    internal static WindowArrangement Of(
        IEnumerable<KeyValuePair<string, ToolWindowPosition>> toolWindows,
        string? maximized,
        IEnumerable<KeyValuePair<string, double>> splits,
        IEnumerable<(string Table, IEnumerable<KeyValuePair<string, int>>? Widths, IEnumerable<string>? Hidden)> tables,
        IEnumerable<KeyValuePair<string, bool>> toggles)
    {
        var arrangement = new WindowArrangement();
        var windows = arrangement.Windows;
        foreach (var (name, position) in toolWindows)
        {
            // Stored sizes never sit below their side's floor, and a remembered other-axis size
            // never sits below that axis's least.
            windows = windows.SetItem(name, position with { Size = Math.Max(position.Size, ToolWindowSizing.MinimumOn(position.Side)), OtherAxisSize = position.OtherAxisSize is { } other ? Math.Max(other, OtherAxisMinimumOn(position.Side)) : null });
        }
        arrangement = arrangement with
        {
            Windows = windows,
            SplitShares = arrangement.SplitShares.SetItems(splits.Select(split => KeyValuePair.Create(split.Key, SplitWithin(split.Value)))),
            ToggleStates = arrangement.ToggleStates.SetItems(toggles),
        };
        // Tables go through the same setters as live edits, so widths are clamped, the cap of 200
        // applies, and the last table listed is the most recently used.
        foreach (var (table, columns, hidden) in tables)
        {
            if (columns != null)
            {
                foreach (var (column, width) in columns)
                {
                    arrangement = arrangement.WithColumnWidth(table, column, width);
                }
            }
            if (hidden != null)
            {
                foreach (var column in hidden)
                {
                    arrangement = arrangement.WithColumnHidden(table, column, true);
                }
            }
        }
        // Maximization is applied last, so it can check the fully built windows.
        return maximized is not null && arrangement.Windows.TryGetValue(maximized, out var held) && held.IsOpen
            ? arrangement with { Maximized = maximized } : arrangement;
    }

    /// <summary>Equates two grids' custom widths entry by entry.</summary>
    private sealed class WidthsComparer : IEqualityComparer<IReadOnlyDictionary<string, int>>
    {

        public static readonly WidthsComparer Instance = new();

        /// <summary>
        /// A null on either side is never equal, not even to another null.
        /// </summary>
        public bool Equals(IReadOnlyDictionary<string, int>? x, IReadOnlyDictionary<string, int>? y)
            => x is not null && y is not null && x.Count == y.Count
                && x.All(entry => y.TryGetValue(entry.Key, out var width) && width == entry.Value);

        /// <summary>
        /// Hashing by count alone stays consistent with Equals, since equal maps always have equal
        /// counts.
        /// </summary>
        public int GetHashCode(IReadOnlyDictionary<string, int> obj) => obj.Count;
    }

    /// <summary>Equates two grids' hidden columns entry by entry.</summary>
    private sealed class HiddenComparer : IEqualityComparer<IReadOnlySet<string>>
    {

        public static readonly HiddenComparer Instance = new();

        public bool Equals(IReadOnlySet<string>? x, IReadOnlySet<string>? y)
            => x is not null && y is not null && x.SetEquals(y);

        /// <summary>
        /// Equal sets have equal counts, so the count hash agrees with SetEquals.
        /// </summary>
        public int GetHashCode(IReadOnlySet<string> obj) => obj.Count;
    }
}
