namespace Jalronor.Sdk.Domain.Identifiers;

/// <summary>An identifier over a <see cref="Guid"/>, built with a constructor that takes it.</summary>
/// <typeparam name="TSelf">The identifier's own type.</typeparam>
public interface IIdentifier<TSelf> : IParsable<TSelf>
    where TSelf : struct, IIdentifier<TSelf>
{
    /// <summary>The value it stands for.</summary>
    Guid Value { get; }
}
