namespace Jalronor.Sdk.Application.Queries;

/// <summary>A message that asks for a stream of <typeparamref name="TItem"/>s.</summary>
/// <typeparam name="TItem">What the stream carries.</typeparam>
public interface IStreamQuery<TItem>;
