namespace Jalronor.Sdk.Desktop.Connections;

/// <summary>Opens a connection to a target; the app implements it.</summary>
/// <typeparam name="TTarget">Where the connector dials.</typeparam>
/// <typeparam name="TOpen">The opened connection.</typeparam>
public interface IConnector<TTarget, TOpen>
    where TTarget : IConnectionTarget
    where TOpen : class, IAsyncDisposable
{
    /// <summary>Opens the connection the request describes.</summary>
    Task<TOpen> ConnectAsync(ConnectionRequest<TTarget> request, CancellationToken cancellationToken);
}
