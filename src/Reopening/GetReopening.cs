using System;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Settings;

namespace Jalronor.Sdk.Desktop.Reopening;

/// <summary>
/// READS the reopening KEEP: whether it is REGISTERED and the REMEMBERED AT-START choice.
/// Counted as a feature for the reopening gates.
/// </summary>
public sealed record GetReopening : IQuery<ReopeningChoice>;

/// <summary>The remembered reopening keep as one query sees it — immutable.</summary>
/// <remarks>
/// The registered flag and the choice come in the same record, so one query answers both.
/// <c>required</c> + the <c>with</c>-only immutable way.
/// </remarks>
public sealed record ReopeningChoice
{
    /// <summary>Whether the environment PERSISTS reopening.</summary>
    public required bool Registered { get; init; }

    /// <summary>The registered at-start choice — opt-out: a project open at close reopens at the next start.</summary>
    public required bool AtStart { get; init; }
}

/// <summary>
/// Answers the reopening queries and commands through the reopening concern, when registered.
/// </summary>
internal sealed class ReopeningHandler(ReopeningAtStart? reopening)
    : IQueryHandler<GetReopening, ReopeningChoice>,
      IQueryHandler<TakeProjectToReopen, string?>,
      ICommandHandler<ChooseReopening>,
      ICommandHandler<KeepReopenedProject>,
      ICommandHandler<ForgetReopenedProject>
{
    // The answer when THIS composition does not register the concern — an embedder without an
    // at-start project has no preference to keep.
    private static readonly ReopeningChoice Unregistered = new()
    {
        Registered = false,
        AtStart = false,
    };

    /// <inheritdoc />
    public Task<ReopeningChoice> HandleAsync(GetReopening query, CancellationToken cancellationToken)
    {
        // Checked before the null-conditional, so a null query is rejected whether or not the
        // concern is registered.
        ArgumentNullException.ThrowIfNull(query);

        // Unregistered also reports AtStart false, so only Registered tells "not persisted" apart
        // from "user opted out".
        return reopening?.ChoiceAsync(cancellationToken) ?? Task.FromResult(Unregistered);
    }

    /// <inheritdoc />
    public Task<string?> HandleAsync(TakeProjectToReopen query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        // Without the concern the answer is null, the same as a spent take or reopening turned
        // off.
        return reopening?.TakeAsync(cancellationToken) ?? Task.FromResult<string?>(null);
    }

    /// <inheritdoc />
    public Task HandleAsync(ChooseReopening command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        // Without the concern a command completes and keeps nothing; no error reaches the caller.
        return reopening?.ChooseAsync(command.AtStart, cancellationToken) ?? Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task HandleAsync(KeepReopenedProject command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        // Checked here as well, so a blank path is rejected even when nothing would be kept.
        ArgumentException.ThrowIfNullOrWhiteSpace(command.Project, nameof(command));

        return reopening?.KeepProjectAsync(command.Project, cancellationToken) ?? Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task HandleAsync(ForgetReopenedProject command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        return reopening?.ForgetProjectAsync(cancellationToken) ?? Task.CompletedTask;
    }
}
