namespace Jalronor.Sdk.Application.Commands;

/// <summary>A message that asks for a change and answers nothing; its handler is an <see cref="Handlers.ICommandHandler{TCommand}"/>.</summary>
public interface ICommand;
