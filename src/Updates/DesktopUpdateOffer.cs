using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Links;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>Keeps a single offer of a <see cref="DesktopUpdate">newer version of the desktop app</see>, found by checks on a schedule or on demand, and downloads and applies it when asked to.</summary>
public sealed class DesktopUpdateOffer : IDisposable
{
	/// <summary>How long after the checks are started the first check for an update begins.</summary>
	public static readonly TimeSpan CheckDelay = TimeSpan.FromSeconds(10);

	/// <summary>How long it takes between checks for an update.</summary>
	public static readonly TimeSpan CheckInterval = TimeSpan.FromHours(6);

	/// <summary>Reports how much of the download of the update of the desktop app has been got through, between <c>0</c> and <c>100</c>.</summary>
	private sealed class Downloaded(DesktopUpdateOffer _offer) : IProgress<int>
	{
		public void Report(int value) => _offer.Report(value);
	}

	private readonly IDesktopUpdates _updates;
	private readonly IExternalLinks _links;
	private readonly TimeProvider _time;
	private readonly ILogger<DesktopUpdateOffer> _logger;
	private readonly IDesktopGuardedEnd? _guardedEnd;

	/// <summary>The update of the desktop app being offered, or <see langword="null"/> when there is none.</summary>
	private OfferedDesktopUpdate? _offered;

	/// <summary>
	/// Set once under the lock, so only the first Start runs the schedule loop.
	/// </summary>
	private bool _started;

	/// <summary>The version of the update of the desktop app last dismissed.</summary>
	/// <remarks>Keeps it from being offered again by a later check, unless the update found is newer or mandatory.</remarks>
	private string? _dismissed;

	/// <summary>Guards the state of the offer.</summary>
	private readonly Lock _gate = new();

	/// <summary>Cancelled when this offer is disposed.</summary>
	private readonly CancellationTokenSource _disposing = new();

	/// <summary>The check for an update asked for on demand, shared by the requests made while it runs.</summary>
	private Task<DesktopUpdateCheck>? _checkingNow;

	/// <summary>When an update of the desktop app was last checked for, or <see langword="null"/> when it has not yet been.</summary>
	private DateTimeOffset? _lastChecked;

	/// <summary>The restart the desktop app allowed, waiting to be told how the installing of the update went.</summary>
	private PendingRestart? _restart;

	/// <summary>Creates an instance of <see cref="DesktopUpdateOffer"/>.</summary>
	/// <param name="updates">Finds and downloads the newer versions of the desktop app.</param>
	/// <param name="links">Opens the package of the update of the desktop app on this device.</param>
	/// <param name="options">Holds the version of the desktop app in use.</param>
	/// <param name="time">Used to know when an update is checked for, and for the interval between.</param>
	/// <param name="logger">Where the problems found along the way are reported.</param>
	/// <param name="guardedEnd">Asks the desktop app to end for a restart, where it guards its ending.</param>
	public DesktopUpdateOffer(
		IDesktopUpdates updates,
		IExternalLinks links,
		IOptions<DesktopUpdatesOptions> options,
		TimeProvider time,
		ILogger<DesktopUpdateOffer> logger,
		IDesktopGuardedEnd? guardedEnd = null)
	{
		ArgumentNullException.ThrowIfNull(updates);
		ArgumentNullException.ThrowIfNull(links);
		ArgumentNullException.ThrowIfNull(options);
		ArgumentNullException.ThrowIfNull(time);
		ArgumentNullException.ThrowIfNull(logger);

		_updates = updates;
		_links = links;
		_time = time;
		_logger = logger;
		_guardedEnd = guardedEnd;
		CurrentVersion = options.Value.CurrentVersion;
	}

	/// <summary>Is raised when the update being offered, or its progress, changes.</summary>
	public event Action? Changed;

	/// <summary>Is raised after an update of the desktop app has been checked for.</summary>
	public event Action? Checked;

	/// <summary>Is raised after a check for an update of the desktop app asked for on demand has been made.</summary>
	internal event Action? CheckedOnDemand;

	/// <summary>When an update of the desktop app was last checked for, or <see langword="null"/> when it has not yet been.</summary>
	public DateTimeOffset? LastChecked
	{
		get
		{
			using var scope = _gate.EnterScope();
			return _lastChecked;
		}
	}

	/// <summary>The version of the desktop app in use.</summary>
	public string CurrentVersion { get; }

	/// <summary>The update of the desktop app being offered, or <see langword="null"/> when there is none.</summary>
	/// <remarks>A mandatory update stays offered after being dismissed.</remarks>
	public OfferedDesktopUpdate? Offered
	{
		get
		{
			using var scope = _gate.EnterScope();
			return _offered;
		}
	}

	/// <summary>Starts checking for updates of the desktop app, first after <see cref="CheckDelay"/> and then every <see cref="CheckInterval"/>.</summary>
	public void Start()
	{
		using (var scope = _gate.EnterScope())
		{
			if (_started)
			{
				return;
			}

			_started = true;
		}

		// The loop is not awaited. It runs until the offer is disposed and handles that
		// cancellation itself.
		_ = CheckEveryIntervalAsync(_disposing.Token);
	}

	/// <summary>Checks, right away, for a newer version of the desktop app.</summary>
	/// <remarks>Concurrent requests to check share a single check, which is not cancelled by the callers.</remarks>
	public Task<DesktopUpdateCheck> CheckNowAsync(CancellationToken cancellationToken)
	{
		Task<DesktopUpdateCheck> checking;
		using (var scope = _gate.EnterScope())
		{
			// A new check begins only when none is running, so callers arriving during a check get
			// the same task.
			if (_checkingNow is null || _checkingNow.IsCompleted)
			{
				// Tied to disposal rather than to any caller's token, so one caller cancelling
				// cannot cancel the check for the others.
				_checkingNow = CheckOnDemandAsync(_disposing.Token);
			}

			checking = _checkingNow;
		}

		return checking.WaitAsync(cancellationToken);
	}

	/// <summary>Downloads the update of the desktop app being offered, reporting how much of it has been got through.</summary>
	/// <remarks>Does nothing when there is none, or when it is already being downloaded.</remarks>
	public async Task DownloadAsync(CancellationToken cancellationToken)
	{
		OfferedDesktopUpdate? offered;
		using (var scope = _gate.EnterScope())
		{
			offered = _offered;
			if (offered is null || offered.Downloading)
			{
				return;
			}

			// Marks the offer as being downloaded, starting over from nothing.
			_offered = offered with { Downloading = true, Progress = 0, Restarting = false, Failed = false, Package = null };
		}

		// Raised after leaving the lock, so handlers never run while it is held.
		Changed?.Invoke();

		// The download gets only the disposal token. The caller's token below only stops this
		// wait.
		var disposing = _disposing.Token;
		Task downloading;
		try
		{
			// A synchronous throw from starting the download is caught here and marks the offer
			// failed, unless it is a cancellation by disposal.
			downloading = AppliedAsync(_updates.ApplyAsync(offered.Update, new Downloaded(this), MayRestartAsync, disposing));
		}
		catch (System.Exception exception) when (exception is not OperationCanceledException || !disposing.IsCancellationRequested)
		{
			_logger.LogWarning(exception, "The update of the desktop app to {Version} could not be downloaded.", offered.Update.Version);
			OfferAgain(true);
			return;
		}

		try
		{
			await downloading.WaitAsync(cancellationToken).ConfigureAwait(false);
		}
		catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
		{
			// The download was cancelled without the caller asking; the update may be downloaded again later.
			OfferAgain(false);
			return;
		}
		catch (OperationCanceledException) when (!disposing.IsCancellationRequested)
		{
			// The caller stopped waiting, and the download goes on: the offer stays downloading, so
			// no second download starts, until a fault or cancellation of this one ends it.
			_ = downloading.ContinueWith(ended =>
			{
				if (ended.Exception is { } failure)
				{
					_logger.LogWarning(failure.InnerException, "The update of the desktop app to {Version} could not be downloaded.", offered.Update.Version);
				}

				OfferAgain(ended.IsFaulted);
			}, CancellationToken.None, TaskContinuationOptions.NotOnRanToCompletion, TaskScheduler.Default);
			throw;
		}
		catch (System.Exception exception) when (exception is not OperationCanceledException || !disposing.IsCancellationRequested)
		{
			_logger.LogWarning(exception, "The update of the desktop app to {Version} could not be downloaded.", offered.Update.Version);
			OfferAgain(true);
			return;
		}

		using (var scope = _gate.EnterScope())
		{
			// The offer was dismissed during the download, so there is nothing left to mark.
			if (_offered is null)
			{
				return;
			}

			// When another version has been offered meanwhile, this download does not apply to it. The
			// same version made mandatory during the download is still this one.
			_offered = _offered.Update.Version != offered.Update.Version ? _offered with { Downloading = false } : _offered with { Progress = 100, Restarting = false };
		}

		Changed?.Invoke();
	}

	/// <summary>Tells a restart that was allowed during <paramref name="applying"/> how it went, once it has.</summary>
	private async Task AppliedAsync(Task applying)
	{
		try
		{
			await applying.ConfigureAwait(false);
		}
		catch (System.Exception failure)
		{
			await EndRestartAsync(failure).ConfigureAwait(false);
			throw;
		}

		await EndRestartAsync(null).ConfigureAwait(false);
	}

	/// <summary>Applies the update of the desktop app being offered.</summary>
	/// <remarks>
	/// An update installed by the desktop app itself is downloaded and installed; one given as a package to download has its package opened.
	/// Does nothing when no update is offered.
	/// </remarks>
	public async Task ApplyAsync(CancellationToken cancellationToken)
	{
		var update = Offered?.Update;
		if (update is { Mode: DesktopUpdateMode.Install })
		{
			await DownloadAsync(cancellationToken).ConfigureAwait(false);
			return;
		}

		if (update is { Mode: DesktopUpdateMode.Download, PackageUri: { } package })
		{
			await OpenAsync(package, cancellationToken).ConfigureAwait(false);
		}
	}

	/// <summary>Stops offering the update of the desktop app being offered.</summary>
	/// <remarks>Does nothing when there is none to offer, or when the one offered is mandatory.</remarks>
	public void Dismiss()
	{
		using (var scope = _gate.EnterScope())
		{
			// Matches only a non-mandatory offer. A null or mandatory one is left as it is.
			if (_offered is not { Mandatory: false })
			{
				return;
			}

			// Remembered so scheduled checks don't offer this version again. Only a newer or
			// mandatory one, or a check on demand, brings it back.
			_dismissed = _offered.Update.Version;
			_offered = null;
		}

		Changed?.Invoke();
	}

	/// <inheritdoc />
	public void Dispose()
	{
		// Cancelling first stops the schedule loop and the running checks and downloads. The guard
		// keeps a second Dispose from cancelling a disposed source.
		if (!_disposing.IsCancellationRequested)
		{
			_disposing.Cancel();
		}

		_disposing.Dispose();
	}

	/// <summary>Checks for an update of the desktop app, first after <see cref="CheckDelay"/>, and then after every <see cref="CheckInterval"/>.</summary>
	/// <param name="disposing">Cancelled when this offer of an update is disposed.</param>
	private async Task CheckEveryIntervalAsync(CancellationToken disposing)
	{
		try
		{
			// Delays go through the TimeProvider, so a fake clock can drive the schedule.
			await Task.Delay(CheckDelay, _time, disposing).ConfigureAwait(false);

			while (true)
			{
				// CheckAsync logs and swallows its own failures, so one failed check never stops
				// the loop. Only cancellation by disposal ends it.
				await CheckAsync(disposing).ConfigureAwait(false);
				await Task.Delay(CheckInterval, _time, disposing).ConfigureAwait(false);
			}
		}
		catch (OperationCanceledException) when (disposing.IsCancellationRequested)
		{
			// Stops checking for updates of the desktop app without it being an error.
		}
	}

	/// <summary>Checks, on the schedule, for a newer version of the desktop app than the one in use, and offers it.</summary>
	private async Task CheckAsync(CancellationToken disposing)
	{
		DesktopUpdate? found;
		try
		{
			// Versions not newer than the one in use are dropped here, so they are never offered.
			var check = Newer(await _updates.CheckAsync(disposing).ConfigureAwait(false));
			found = check;
		}
		catch (System.Exception exception) when (exception is not OperationCanceledException || !disposing.IsCancellationRequested)
		{
			_logger.LogWarning(exception, "The desktop app could not find out whether a newer version of it was published.");
			return;
		}

		Answered(found);
	}

	/// <summary>Checks for an update of the desktop app right away, offering the update found even when it was dismissed before.</summary>
	/// <param name="disposing">Cancelled when this offer of an update is disposed.</param>
	private async Task<DesktopUpdateCheck> CheckOnDemandAsync(CancellationToken disposing)
	{
		// Leaves the caller, which holds the lock, before checking.
		await Task.CompletedTask.ConfigureAwait(ConfigureAwaitOptions.ForceYielding);

		DesktopUpdate? found;
		try
		{
			found = Newer(await _updates.CheckAsync(disposing).ConfigureAwait(false));
		}
		catch (System.Exception exception) when (exception is not OperationCanceledException || !disposing.IsCancellationRequested)
		{
			_logger.LogWarning(exception, "The desktop app could not find out whether a newer version of it was published.");
			// A failed check on demand is answered as Failed rather than thrown. A cancellation by
			// disposal still propagates.
			return new DesktopUpdateCheck { Outcome = DesktopUpdateCheckOutcome.Failed };
		}

		if (found is not null)
		{
			// An update asked for on demand is offered even when it was dismissed before.
			using (var scope = _gate.EnterScope())
			{
				// Cleared only when something was found. An up-to-date answer leaves the earlier
				// dismissal in force.
				_dismissed = null;
			}
		}

		Answered(found);
		// Checked has just been raised for this check as for scheduled ones; this event follows it
		// only for checks on demand.
		CheckedOnDemand?.Invoke();

		return found is not null
			? new DesktopUpdateCheck { Outcome = DesktopUpdateCheckOutcome.Available, Update = found }
			: new DesktopUpdateCheck { Outcome = DesktopUpdateCheckOutcome.UpToDate };
	}

	/// <summary><paramref name="found"/> when it is newer than the version of the desktop app in use, or when that version is unknown; <see langword="null"/> otherwise.</summary>
	private DesktopUpdate? Newer(DesktopUpdate? found) =>
		found is not null && !(string.IsNullOrWhiteSpace(CurrentVersion) || found.IsNewerThan(CurrentVersion)) ? null : found;

	/// <summary>Records when the check was made, offers the update of the desktop app <paramref name="found"/>, if any, and raises <see cref="Checked"/>.</summary>
	private void Answered(DesktopUpdate? found)
	{
		using (var scope = _gate.EnterScope())
		{
			// Recorded even when nothing was found, since the check itself succeeded.
			_lastChecked = _time.GetUtcNow();
		}

		if (found is not null)
		{
			Offer(found);
		}

		Checked?.Invoke();
	}

	/// <summary>Offers <paramref name="found"/>, unless it is not newer than the update already offered, or it was dismissed and is neither newer nor mandatory.</summary>
	/// <remarks>While the update offered is being downloaded, it is only made mandatory when <paramref name="found"/> is the same version and mandatory.</remarks>
	private void Offer(DesktopUpdate found)
	{
		using (var scope = _gate.EnterScope())
		{
			// With a download running, the offer is kept and only flagged mandatory when the same
			// version turns up mandatory, so its progress stays. With an offer not downloading, a
			// newer or newly mandatory update replaces it as a fresh offer, staying mandatory if
			// either was. With nothing offered, the update is offered unless a version was
			// dismissed and this one is neither mandatory nor newer than it. For example, the
			// dismissed version found again, not mandatory, stays unoffered.
			var offered = _offered is { } current
				? current.Downloading ? !MakesMandatory(found, current) ? null : current with { Update = current.Update with { Mandatory = true } }
				: MakesMandatory(found, current) || found.IsNewerThan(current.Update.Version) ? new OfferedDesktopUpdate { Update = found with { Mandatory = found.Mandatory || current.Mandatory } }
				: null
				: _dismissed is null || found.Mandatory || found.IsNewerThan(_dismissed) ? new OfferedDesktopUpdate { Update = found } : null;

			if (offered is null)
			{
				return;
			}

			_offered = offered;
		}

		Changed?.Invoke();
	}

	/// <summary>Whether <paramref name="found"/> is the same version as <paramref name="current"/> and mandatory, while <paramref name="current"/> is not.</summary>
	private static bool MakesMandatory(DesktopUpdate found, OfferedDesktopUpdate current) =>
		!(!found.Mandatory || current.Mandatory || found.IsNewerThan(current.Update.Version) || current.Update.IsNewerThan(found.Version));

	/// <summary>Opens the package of the update of the desktop app at <paramref name="package"/>, and then dismisses the offer.</summary>
	private async Task OpenAsync(Uri package, CancellationToken cancellationToken)
	{
		try
		{
			await _links.OpenAsync(package, cancellationToken).ConfigureAwait(false);
		}
		catch (System.Exception exception) when (exception is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
		{
			_logger.LogWarning(exception, "The package {Package} of the update of the desktop app could not be opened.", package);
			// A failed open leaves the offer in place so it can be tried again.
			return;
		}

		// Hides a non-mandatory offer once its package has opened. A mandatory one stays offered.
		Dismiss();
	}

	/// <summary>Ends the download of the update being offered, marking whether it <paramref name="failed"/>, so it may be downloaded again.</summary>
	private void OfferAgain(bool failed)
	{
		using (var scope = _gate.EnterScope())
		{
			// Only a running download is ended. An offer dismissed in the meantime is left alone.
			if (_offered is not { Downloading: true })
			{
				return;
			}

			_offered = _offered with { Downloading = false, Restarting = false, Failed = failed };
		}

		Changed?.Invoke();
	}

	/// <summary>Asks the desktop app to end for a restart into the update being downloaded.</summary>
	/// <returns>
	/// <see langword="true"/> when there is nothing to ask or the ending was allowed; <see langword="false"/> when no update is being downloaded;
	/// otherwise what the request to end answered.
	/// </returns>
	private async Task<bool> MayRestartAsync(CancellationToken cancellationToken)
	{
		if (_guardedEnd is null)
		{
			return true;
		}

		using (var scope = _gate.EnterScope())
		{
			if (_offered is not { Downloading: true } downloaded)
			{
				return false;
			}

			_offered = downloaded with { Restarting = true };
		}

		Changed?.Invoke();

		var allowed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
		var restarted = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
		var request = _guardedEnd.RequestEndAsync(DesktopEnding.Restart, () => { allowed.TrySetResult(); return restarted.Task; }, cancellationToken);

		if (await Task.WhenAny(allowed.Task, request).ConfigureAwait(false) != allowed.Task)
		{
			// The request ended before the ending was allowed.
			return await request.ConfigureAwait(false);
		}

		using (var scope = _gate.EnterScope())
		{
			_restart = new() { Restarted = restarted, Request = request };
		}

		return true;
	}

	/// <summary>Tells the restart that was allowed how the installing of the update went, and waits for the request to end.</summary>
	private async Task EndRestartAsync(Exception? failure)
	{
		PendingRestart? restart;
		using (var scope = _gate.EnterScope())
		{
			restart = _restart;
			_restart = null;
		}

		if (restart is null)
		{
			return;
		}

		if (failure is null)
		{
			restart.Restarted.TrySetResult();
		}
		else
		{
			restart.Restarted.TrySetException(failure);
		}

		try
		{
			await restart.Request.ConfigureAwait(false);
		}
		catch (System.Exception) when (failure is not null)
		{
			// The failure given has already been reported.
		}
	}

	/// <summary>Records how much of the download of the update of the desktop app being offered has been got through, clamped between <c>0</c> and <c>100</c>, and raises <see cref="Changed"/>.</summary>
	private void Report(int percent)
	{
		using (var scope = _gate.EnterScope())
		{
			// Out-of-range reports are pinned, for example 130 becomes 100 and -4 becomes 0.
			var progress = Math.Clamp(percent, 0, 100);
			// Reports that come after the download ended, or that repeat the last value, are
			// dropped so Changed isn't raised for nothing.
			if (_offered is not { Downloading: true } downloading || downloading.Progress == progress)
			{
				return;
			}

			_offered = downloading with { Progress = progress };
		}

		Changed?.Invoke();
	}

	/// <summary>A restart the desktop app allowed, waiting for the installing of the update.</summary>
	private sealed class PendingRestart
	{
		/// <summary>Completed, or failed, once the installing of the update has ended.</summary>
		public required TaskCompletionSource Restarted { get; init; }

		/// <summary>The request to end the desktop app for the restart.</summary>
		public required Task<bool> Request { get; init; }
	}
}
