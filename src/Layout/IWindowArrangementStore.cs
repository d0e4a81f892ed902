namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>
/// Keeps the arrangements tool windows open as, while the SDK runs.
/// </summary>
/// <remarks>
/// Where they live is the store's own concern; a file does not have to be the
/// answer. The shipped store keeps them in memory, deliberately, so the framework
/// leaves nothing on the disk behind.
/// </remarks>
public interface IWindowArrangementStore
{
    /// <summary>Reads every arrangement kept at runtime.</summary>
    ValueTask<WindowArrangements> ReadAsync(CancellationToken cancellationToken);

    /// <summary>Applies a change to the arrangements and keeps the result.</summary>
    ValueTask<WindowArrangements> UpdateAsync(
        Func<WindowArrangements, WindowArrangements> change,
        CancellationToken cancellationToken);

    /// <summary>Reads what the scope should open as.</summary>
    async ValueTask<WindowArrangement> ReadAsync(string scope, CancellationToken cancellationToken)
    {
        // A null scope throws before anything is read.
        ArgumentNullException.ThrowIfNull(scope);
        // Reads the whole set, then picks out the one scope from that single snapshot.
        return (await ReadAsync(cancellationToken).ConfigureAwait(false)).For(scope);
    }

    /// <summary>Keeps what a scope's window opens as, from now on.</summary>
    async ValueTask SaveAsync(
        string scope,
        WindowArrangement arrangement,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(scope);
        ArgumentNullException.ThrowIfNull(arrangement);
        // Goes through UpdateAsync, so a save is applied by the same path as every other change.
        await UpdateAsync(kept => kept.Saved(scope, arrangement), cancellationToken).ConfigureAwait(false);
    }
}
