using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.History;

/// <summary>The command that forgets a single history entry by identifier</summary>
/// <param name="History">The name of the history the entry belongs to</param>
/// <param name="Scope">The scope the entry belongs to</param>
/// <param name="Id">The identifier of the entry to forget</param>
public sealed record ForgetHistoryEntry(string History, string Scope, Guid Id) : ICommand;

/// <summary>Handles <see cref="ForgetHistoryEntry"/></summary>
internal sealed class ForgetHistoryEntryHandler : ICommandHandler<ForgetHistoryEntry> {
	/// <summary>
	/// Resolved per command rather than at construction, so one handler serves every named history.
	/// </summary>
	private HistoryByName histories;

	public ForgetHistoryEntryHandler(HistoryByName histories) => this.histories = histories;

	public async Task HandleAsync(ForgetHistoryEntry command, CancellationToken cancellationToken) {
		ArgumentNullException.ThrowIfNull(command);

		// Of throws InvalidOperationException before anything is forgotten when no history was
		// composed under this name.
		await histories.Of(command.History).ForgetAsync(command.Scope, command.Id, cancellationToken).ConfigureAwait(false);
	}
}
