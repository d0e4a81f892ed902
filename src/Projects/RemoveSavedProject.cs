namespace Jalronor.Sdk.Desktop.Projects;

using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.DomainEvents;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Domain.Identifiers;
using Microsoft.Extensions.Logging;

/// <summary>Forgets a saved project, a kind's own.</summary>
/// <typeparam name="TDetails">The kind's details.</typeparam>
/// <param name="Id">The project to forget.</param>
/// <remarks>Forgetting a project already forgotten, or one that never was, is not a mistake: the project, whatever it was, is not saved, and that is what was asked for, so it is done.</remarks>
public sealed record RemoveSavedProject<TDetails>(Guid Id) : ICommand
	where TDetails : ISavedProjectDetails;

/// <summary>
/// Takes the project out of the saved list first, then asks the secure storage to let its secrets
/// go, then publishes the removal. A project not saved ends it before any of that.
/// </summary>
internal sealed class RemoveSavedProjectHandler<TDetails> : ICommandHandler<RemoveSavedProject<TDetails>>
	where TDetails : ISavedProjectDetails
{
	private ISavedProjectsStore<TDetails> store;
	private SavedProjectSecrets secrets;
	private IDomainEventPublisher events;
	private TimeProvider clock;
	private ILogger<RemoveSavedProjectHandler<TDetails>> log;

	public RemoveSavedProjectHandler(ISavedProjectsStore<TDetails> store, SavedProjectSecrets secrets, IDomainEventPublisher events, TimeProvider clock, ILogger<RemoveSavedProjectHandler<TDetails>> log)
	{
		this.store = store;
		this.secrets = secrets;
		this.events = events;
		this.clock = clock;
		this.log = log;
	}

	public async Task HandleAsync(RemoveSavedProject<TDetails> command, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(command);

		// Set inside the update so the steps after it know which project went; it stays null when
		// no saved project has the id.
		SavedProject<TDetails>? removed = null;

		await store.UpdateAsync
		(
			saved =>
			{
				// SingleOrDefault throws when two saved projects share the id, so each id is
				// expected once.
				removed = saved.SingleOrDefault(project => project.Id.Value == command.Id);
				if (removed is null)
					return null;

				var kept = new List<SavedProject<TDetails>>();
				kept.AddRange(saved.Where(project => project.Id.Value != command.Id));

				return kept;
			},
			cancellationToken
		).ConfigureAwait(false);
		if (removed is null)
			return;

		// The project is already forgotten. If the secure storage refuses to let its secrets go, that does not undo it: the secrets left behind are recorded, and the removal is published all the same.
		var asked = await secrets.ForgetAsync(removed, cancellationToken).ConfigureAwait(false);
		if (asked.Count > 0)
			RemoveSavedProjectLog.SecretsLeft(log, removed.Id.ToCanonicalString(), string.Join(", ", asked));

		// The removal is stamped with the clock's time now, after the secrets were asked for, just
		// before it is published.
		removed.Remove(clock.GetUtcNow());
		await events.PublishAsync(removed, cancellationToken).ConfigureAwait(false);
	}
}

internal static partial class RemoveSavedProjectLog
{
	[LoggerMessage(EventId = 1, Level = LogLevel.Warning, Message = "The saved project {Project} was removed, but the secure storage refused to forget its secrets {Secrets}; they stay in it.")]
	public static partial void SecretsLeft(ILogger log, string project, string secrets);
}
