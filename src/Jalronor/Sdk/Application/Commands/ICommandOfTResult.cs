namespace Jalronor.Sdk.Application.Commands;

/// <summary>A message that asks for a change and answers a <typeparamref name="TResult"/>.</summary>
/// <typeparam name="TResult">What the handler answers.</typeparam>
public interface ICommand<TResult>;
