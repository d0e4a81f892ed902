namespace Jalronor.Sdk.Application.Queries;

/// <summary>A message that asks for a <typeparamref name="TResult"/> and changes nothing.</summary>
/// <typeparam name="TResult">What the handler answers.</typeparam>
public interface IQuery<TResult>;
