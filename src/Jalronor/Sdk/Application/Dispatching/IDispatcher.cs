using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Application.Dispatching;

/// <summary>Runs each message through the one handler registered for it.</summary>
public interface IDispatcher
{
    /// <summary>Sends a command that answers nothing.</summary>
    Task SendAsync(ICommand command, CancellationToken cancellationToken = default);

    /// <summary>Sends a command and answers its result.</summary>
    Task<TResult> SendAsync<TResult>(ICommand<TResult> command, CancellationToken cancellationToken = default);

    /// <summary>Runs a query and answers its result.</summary>
    Task<TResult> QueryAsync<TResult>(IQuery<TResult> query, CancellationToken cancellationToken = default);

    /// <summary>Opens a stream query; it runs as it is read.</summary>
    IAsyncEnumerable<TItem> StreamAsync<TItem>(IStreamQuery<TItem> query, CancellationToken cancellationToken = default);
}
