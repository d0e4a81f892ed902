using Jalronor.Sdk.Application.Commands;

namespace Jalronor.Sdk.Application.Handlers;

/// <summary>Carries out a <typeparamref name="TCommand"/>.</summary>
/// <typeparam name="TCommand">The command handled.</typeparam>
public interface ICommandHandler<in TCommand>
    where TCommand : ICommand
{
    /// <summary>Carries out the command.</summary>
    Task HandleAsync(TCommand command, CancellationToken cancellationToken);
}
