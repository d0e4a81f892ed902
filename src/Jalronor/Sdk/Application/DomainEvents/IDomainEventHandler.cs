using Jalronor.Sdk.Domain;

namespace Jalronor.Sdk.Application.DomainEvents;

/// <summary>Is told of each published <typeparamref name="TEvent"/>.</summary>
/// <typeparam name="TEvent">The event handled.</typeparam>
public interface IDomainEventHandler<in TEvent>
    where TEvent : IDomainEvent
{
    /// <summary>Handles the event.</summary>
    Task HandleAsync(TEvent domainEvent, CancellationToken cancellationToken);
}
