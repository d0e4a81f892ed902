namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>
/// Keeps the declared set and every runtime change to it in memory.
/// </summary>
/// <remarks>
/// Nothing is written to disk, so the framework leaves no trace of a run.
/// </remarks>
internal sealed class InMemoryWindowArrangementStore : IWindowArrangementStore
{
    /// <summary>
    /// Serialises reads against updates, so each update's read, change and write happen without
    /// another update in between.
    /// </summary>
    private readonly Lock _gate = new();

    private WindowArrangements _kept;

    /// <summary>Starts with the declared arrangement in memory.</summary>
    public InMemoryWindowArrangementStore(WindowArrangement declared) =>
        _kept = WindowArrangements.Of(declared, null);

    /// <summary>Reads the arrangements in memory.</summary>
    public ValueTask<WindowArrangements> ReadAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var scope = _gate.EnterScope();
        return ValueTask.FromResult(_kept);
    }

    /// <summary>Changes the arrangements in memory.</summary>
    public ValueTask<WindowArrangements> UpdateAsync(
        Func<WindowArrangements, WindowArrangements> change,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(change);
        // Cancellation is checked only before the gate is taken; once inside, the update always
        // completes.
        cancellationToken.ThrowIfCancellationRequested();
        using var scope = _gate.EnterScope();
        // The change runs while the gate is held, so concurrent updates apply one after another
        // and none overwrites another's result.
        var updated = change(_kept);
        // A null result throws before assignment, so the kept set is never null.
        ArgumentNullException.ThrowIfNull(updated, nameof(change));
        _kept = updated;
        return ValueTask.FromResult(updated);
    }
}
