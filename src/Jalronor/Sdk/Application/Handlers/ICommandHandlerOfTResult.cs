using Jalronor.Sdk.Application.Commands;

namespace Jalronor.Sdk.Application.Handlers;

/// <summary>Carries out a <typeparamref name="TCommand"/> and answers its result.</summary>
/// <typeparam name="TCommand">The command handled.</typeparam>
/// <typeparam name="TResult">What it answers.</typeparam>
public interface ICommandHandler<in TCommand, TResult>
    where TCommand : ICommand<TResult>
{
    /// <summary>Carries out the command.</summary>
    Task<TResult> HandleAsync(TCommand command, CancellationToken cancellationToken);
}
