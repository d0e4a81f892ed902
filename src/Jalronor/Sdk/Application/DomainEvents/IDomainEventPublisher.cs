using Jalronor.Sdk.Domain;

namespace Jalronor.Sdk.Application.DomainEvents;

/// <summary>Hands the pending events of an aggregate to their handlers.</summary>
public interface IDomainEventPublisher
{
    /// <summary>Publishes each pending event of <paramref name="aggregate"/>, then clears them.</summary>
    Task PublishAsync<TId>(AggregateRoot<TId> aggregate, CancellationToken cancellationToken);
}
