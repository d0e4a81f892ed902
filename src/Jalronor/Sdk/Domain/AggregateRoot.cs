namespace Jalronor.Sdk.Domain;

/// <summary>An entity with an identity that gathers the events that happen to it until they are published.</summary>
/// <typeparam name="TId">The type of its identity.</typeparam>
public abstract class AggregateRoot<TId>
{
    private readonly List<IDomainEvent> _domainEvents = [];

    /// <summary>Its identity.</summary>
    public required TId Id { get; init; }

    /// <summary>The events not yet published.</summary>
    public IReadOnlyList<IDomainEvent> DomainEvents => _domainEvents;

    /// <summary>Forgets the events, once they are published.</summary>
    public void ClearDomainEvents() => _domainEvents.Clear();

    /// <summary>Keeps an event until it is published.</summary>
    protected void AddDomainEvent(IDomainEvent domainEvent)
    {
        ArgumentNullException.ThrowIfNull(domainEvent);
        _domainEvents.Add(domainEvent);
    }
}
