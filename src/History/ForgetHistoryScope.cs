using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.History;

/// <summary>The command that forgets every history entry of a scope</summary>
/// <param name="History">The name of the history to clear</param>
/// <param name="Scope">The scope whose entries are forgotten</param>
public sealed record ForgetHistoryScope(string History, string Scope) : ICommand;

/// <summary>Handles <see cref="ForgetHistoryScope"/></summary>
internal sealed class ForgetHistoryScopeHandler : ICommandHandler<ForgetHistoryScope> {
	/// <summary>
	/// Looked up by name on each command, not bound to one history.
	/// </summary>
	private HistoryByName histories;

	public ForgetHistoryScopeHandler(HistoryByName histories) => this.histories = histories;

	public async Task HandleAsync(ForgetHistoryScope command, CancellationToken cancellationToken) {
		ArgumentNullException.ThrowIfNull(command);

		// Clears the whole scope in one call. An unknown history name throws from Of before any
		// entry is touched.
		await histories.Of(command.History).ForgetScopeAsync(command.Scope, cancellationToken).ConfigureAwait(false);
	}
}
