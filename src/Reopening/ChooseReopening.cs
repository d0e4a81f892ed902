using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Settings;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Reopening;

/// <summary>
/// KEEPS the user's choice of whether to reopen the project at each start — the command keeps
/// the data, it never navigates. The remembered project itself is left as it is.
/// Counted as a feature for the reopening gates.
/// </summary>
/// <param name="AtStart">
/// <c>true</c>: a project open at close reopens at the next start; <c>false</c>: nothing does.
/// </param>
public sealed record ChooseReopening(bool AtStart) : ICommand;

/// <summary>
/// Remembers the at-start project and the user's choice in one settings section, and hands the
/// project out once per process. Keeping is SERIALIZED. A write failure (disk full, an AV lock —
/// IOException; a denied directory — UnauthorizedAccessException) is LOGGED and suppressed:
/// the memory is convenience, never a reason to fail a call.
/// </summary>
internal sealed class ReopeningAtStart(
    IDesktopSettingsStore store,
    IDesktopSettingsSection<DesktopReopening> section,
    DesktopSettingsSectionState<DesktopReopening> state,
    ILogger<ReopeningAtStart> log)
{
    // Keeping is SERIALIZED: a plain read-modify-write could keep a STALE change over a NEWER one.
    private readonly SemaphoreSlim _keeping = new(1, 1);

    /// <summary>
    /// 0 until the first take, then 1 for the rest of the process.
    /// </summary>
    private int _taken;

    /// <inheritdoc cref="ReopeningHandler"/>
    public async Task<ReopeningChoice> ChoiceAsync(CancellationToken cancellationToken)
    {
        // Registered is always true here; only the handler answers unregistered.
        DesktopReopening kept = await state.ReadAsync(store, cancellationToken).ConfigureAwait(false);
        return new()
        {
            Registered = true,
            AtStart = kept.AtStart,
        };
    }

    /// <summary>The at-start project to load once; null when reopening is off or it was already taken.</summary>
    public async Task<string?> TakeAsync(CancellationToken cancellationToken)
    {
        // The take is ONCE per process.
        if (Interlocked.Exchange(ref _taken, 1) == 1)
        {
            return null;
        }

        // The flag is already set here, so a read that throws or is cancelled still spends the one
        // take.
        DesktopReopening kept = await state.ReadAsync(store, cancellationToken).ConfigureAwait(false);

        // Project can be null even with AtStart on: the default remembers nothing, and forgetting
        // clears it.
        return kept.AtStart ? kept.Project : null;
    }

    /// <summary>Keeps the at-start choice.</summary>
    public Task ChooseAsync(bool atStart, CancellationToken cancellationToken)
        => KeepAsync(currentKept => currentKept with { AtStart = atStart }, cancellationToken);

    /// <summary>KEEPS one item's remembered project — the SINGLE way an item is remembered.</summary>
    /// <param name="project">The item's restore file (a project or a tray session).</param>
    public Task KeepProjectAsync(string project, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(project);
        return KeepAsync(currentKept => currentKept with { Project = project }, cancellationToken);
    }

    /// <summary>FORGETS the remembered project.</summary>
    public Task ForgetProjectAsync(CancellationToken cancellationToken)
        => KeepAsync(currentKept => currentKept with { Project = null! }, cancellationToken);

    // ONE read-modify-write path for the choice, the forgetting, AND the item keeping, serialized —
    // concurrent saves each reading a STALE document would otherwise lose one change.
    private async Task KeepAsync(
        Func<DesktopReopening, DesktopReopening> change, CancellationToken cancellationToken)
    {
        // A cancelled wait throws before the try, so Release is never called for a slot that was
        // never taken.
        await _keeping.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Read inside the semaphore, so the change sees the previous keep's write-through and
            // not an older document.
            DesktopReopening kept = await state.ReadAsync(store, cancellationToken).ConfigureAwait(false);
            DesktopReopening next = change(kept);

            // The write comes before state.Kept; if it throws, the in-memory state keeps the
            // previous document.
            await store.WriteSectionAsync(section, next, cancellationToken).ConfigureAwait(false);

            // WRITE-THROUGH: the next read is this exact document.
            state.Kept(next);
        }
        catch (Exception caught) when (caught is IOException or UnauthorizedAccessException)
        {
            // Only disk and access failures are swallowed; cancellation and every other exception
            // reach the caller.
            ReopeningLog.Unwritten(log, section.Name);
        }
        finally
        {
            // The previous count is not needed.
            _keeping.Release();
        }
    }
}
