namespace Jalronor.Sdk.Domain;

/// <summary>Something that happened to an aggregate, published once it is done.</summary>
public interface IDomainEvent
{
    /// <summary>When it happened.</summary>
    DateTimeOffset OccurredOn { get; }
}
