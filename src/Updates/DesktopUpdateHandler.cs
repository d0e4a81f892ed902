/*
 * Passes the desktop update commands and the running-version query on to one injected offer
 * object, which holds all the state; the handler keeps none of its own. Every method first rejects
 * a null request. The synchronous ones check cancellation before acting and then return a
 * completed task. The asynchronous ones pass the token on to the offer instead.
 */
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>The desktop app's handling of the <see cref="CheckForDesktopUpdate"/>, <see cref="DownloadDesktopUpdate"/>, <see cref="ApplyDesktopUpdate"/>, <see cref="DismissDesktopUpdate"/> and <see cref="StartDesktopUpdateChecks"/> commands and of the <see cref="GetDesktopVersionRunning"/> query.</summary>
internal sealed class DesktopUpdateHandler : ICommandHandler<CheckForDesktopUpdate, DesktopUpdateCheck>, ICommandHandler<DownloadDesktopUpdate>, ICommandHandler<ApplyDesktopUpdate>, ICommandHandler<DismissDesktopUpdate>, ICommandHandler<StartDesktopUpdateChecks>, IQueryHandler<GetDesktopVersionRunning, string>
{
	private DesktopUpdateOffer _offer;

	/// <summary>Creates an instance of <see cref="DesktopUpdateHandler"/>.</summary>
	/// <param name="offer">The shared state of the update offer.</param>
	public DesktopUpdateHandler(DesktopUpdateOffer offer)
	{
		_offer = offer;
	}

	/// <inheritdoc />
	public Task<string> HandleAsync(GetDesktopVersionRunning query, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(query);
		cancellationToken.ThrowIfCancellationRequested();

		return Task.FromResult(_offer.CurrentVersion);
	}

	/// <inheritdoc />
	public Task HandleAsync(DismissDesktopUpdate command, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(command);
		cancellationToken.ThrowIfCancellationRequested();

		// When the offered update is mandatory, or nothing is offered, this does nothing.
		_offer.Dismiss();
		return Task.CompletedTask;
	}

	/// <inheritdoc />
	public Task HandleAsync(StartDesktopUpdateChecks command, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(command);
		cancellationToken.ThrowIfCancellationRequested();

		// Only the first call starts the schedule: a first check after CheckDelay, then one every
		// CheckInterval.
		_offer.Start();
		return Task.CompletedTask;
	}

	/// <inheritdoc />
	public async Task<DesktopUpdateCheck> HandleAsync(CheckForDesktopUpdate command, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(command);

		// The token only stops this caller waiting, because concurrent requests share one check
		// that callers cannot cancel.
		return await _offer.CheckNowAsync(cancellationToken).ConfigureAwait(false);
	}

	/// <inheritdoc />
	public async Task HandleAsync(DownloadDesktopUpdate command, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(command);

		// Returns at once when nothing is offered or a download is already running.
		await _offer.DownloadAsync(cancellationToken).ConfigureAwait(false);
	}

	/// <inheritdoc />
	public async Task HandleAsync(ApplyDesktopUpdate command, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(command);

		// An Install-mode update is downloaded and installed; a Download-mode one has its package
		// opened and then the offer is dismissed.
		await _offer.ApplyAsync(cancellationToken).ConfigureAwait(false);
	}
}
