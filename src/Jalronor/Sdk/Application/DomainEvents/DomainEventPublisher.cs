using System.Reflection;
using Jalronor.Sdk.Domain;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Application.DomainEvents;

/// <summary>
/// Publishes to the <see cref="IDomainEventHandler{TEvent}"/>s registered in its scope for each event's own
/// type, in turn; with none registered, the event goes to nobody.
/// </summary>
public sealed class DomainEventPublisher(IServiceProvider services) : IDomainEventPublisher
{
    private readonly IServiceProvider _services = services ?? throw new ArgumentNullException(nameof(services));

    /// <inheritdoc />
    public async Task PublishAsync<TId>(AggregateRoot<TId> aggregate, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(aggregate);

        foreach (IDomainEvent domainEvent in aggregate.DomainEvents.ToArray())
        {
            Type handlerType = typeof(IDomainEventHandler<>).MakeGenericType(domainEvent.GetType());
            foreach (object? handler in _services.GetServices(handlerType))
            {
                await ((Task)handlerType.GetMethod(nameof(IDomainEventHandler<IDomainEvent>.HandleAsync))!
                    .Invoke(handler, BindingFlags.DoNotWrapExceptions, null, [domainEvent, cancellationToken], null)!).ConfigureAwait(false);
            }
        }

        aggregate.ClearDomainEvents();
    }
}
