namespace Jalronor.Sdk.Desktop.Connections;

/// <summary>The one open connection of the app: opening another closes it first, and disposing closes it.</summary>
/// <typeparam name="TTarget">Where the connector dials.</typeparam>
/// <typeparam name="TOpen">The opened connection.</typeparam>
/// <param name="connector">The connector that opens the connections.</param>
public sealed class ConnectionLifecycle<TTarget, TOpen>(IConnector<TTarget, TOpen> connector) : IAsyncDisposable
    where TTarget : IConnectionTarget
    where TOpen : class, IAsyncDisposable
{
    private readonly IConnector<TTarget, TOpen> _connector = connector ?? throw new ArgumentNullException(nameof(connector));
    private readonly SemaphoreSlim _gate = new(1, 1);

    /// <summary>The open connection, or none.</summary>
    public TOpen? Open { get; private set; }

    /// <summary>Closes the open connection, if any, then opens the one <paramref name="request"/> describes.</summary>
    public async Task<TOpen> OpenAsync(ConnectionRequest<TTarget> request, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            await CloseOpenAsync().ConfigureAwait(false);
            return Open = await _connector.ConnectAsync(request, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>Closes the open connection, if any.</summary>
    public async Task CloseAsync(CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            await CloseOpenAsync().ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>Closes the open connection, if any.</summary>
    public async ValueTask DisposeAsync() => await CloseAsync(CancellationToken.None).ConfigureAwait(false);

    private async Task CloseOpenAsync()
    {
        TOpen? open = Open;
        Open = null;
        if (open is not null)
        {
            await open.DisposeAsync().ConfigureAwait(false);
        }
    }
}
