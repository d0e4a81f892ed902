/*
 * Routes each message to a handler by closing the matching open handler interface over the
 * message's runtime type and any result type, resolving that from the scope's provider and calling
 * its method by reflection. The public methods only choose the interface, method name and result
 * types, then cast what Handle answers.
 */
using System.Reflection;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Application.Dispatching;

/// <summary>
/// The dispatcher of a scope: it resolves from that scope the handler last registered for the message's
/// own type, and lets what the handler answers or throws through as it is.
/// </summary>
public sealed class Dispatcher(IServiceProvider services) : IDispatcher
{
    private readonly IServiceProvider _services = services ?? throw new ArgumentNullException(nameof(services));

    /// <inheritdoc />
    public Task SendAsync(ICommand command, CancellationToken cancellationToken = default) =>
        (Task)Handle(typeof(ICommandHandler<>), nameof(ICommandHandler<ICommand>.HandleAsync), command, [], cancellationToken);

    /// <inheritdoc />
    public Task<TResult> SendAsync<TResult>(ICommand<TResult> command, CancellationToken cancellationToken = default) =>
        (Task<TResult>)Handle(typeof(ICommandHandler<,>), "HandleAsync", command, [typeof(TResult)], cancellationToken);

    /// <inheritdoc />
    public Task<TResult> QueryAsync<TResult>(IQuery<TResult> query, CancellationToken cancellationToken = default) =>
        (Task<TResult>)Handle(typeof(IQueryHandler<,>), "HandleAsync", query, [typeof(TResult)], cancellationToken);

    /// <inheritdoc />
    public IAsyncEnumerable<TItem> StreamAsync<TItem>(IStreamQuery<TItem> query, CancellationToken cancellationToken = default) =>
        (IAsyncEnumerable<TItem>)Handle(typeof(IStreamQueryHandler<,>), "Handle", query, [typeof(TItem)], cancellationToken);

    private object Handle(Type handlerType, string method, object message, Type[] results, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(message);

        // The message's runtime type is used, so a handler registered only for a base type or
        // interface of the message is never found.
        Type closed = handlerType.MakeGenericType([message.GetType(), .. results]);
        object handler = _services.GetService(closed)
            ?? throw new InvalidOperationException($"No handler is registered for {message.GetType().Name}.");

        // DoNotWrapExceptions lets a handler's synchronous throw surface as itself, not as a
        // TargetInvocationException; each closed interface declares one method of that name.
        return closed.GetMethod(method)!.Invoke(
            handler, BindingFlags.DoNotWrapExceptions, null, [message, cancellationToken], null)!;
    }
}
