namespace Jalronor.Sdk.Desktop.Usage;

using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

/// <summary>Query for the desktop host's sharing of the use of the app—see <see cref="IDesktopUsageSharing"/>.</summary>
public sealed record GetUsageSharing : IQuery<bool?>;

/// <summary>Command to set the desktop host's sharing of the use of the app—see <see cref="IDesktopUsageSharing"/>.</summary>
/// <param name="Shares">Whether the desktop host shares the use of the app.</param>
public sealed record SetUsageSharing(bool Shares) : ICommand;

/// <summary>The desktop host's queries and commands on the sharing of the use of the app.</summary>
internal sealed class UsageSharingHandler(IDesktopUsageSharing? sharing)
    : IQueryHandler<GetUsageSharing, bool?>, ICommandHandler<SetUsageSharing>
{
    /// <inheritdoc />
    public async Task<bool?> HandleAsync(GetUsageSharing query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        // With no sharing composed, the answer is null rather than false, so "not known" stays
        // distinct from "not shared".
        return sharing is { } available ? await available.SharesAsync(cancellationToken).ConfigureAwait(false) : null;
    }

    /// <inheritdoc />
    public async Task HandleAsync(SetUsageSharing command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        // The set throws rather than doing nothing, because there is nowhere to keep the choice.
        if (sharing is not { } available)
        {
            throw new InvalidOperationException("The host composes no sharing of the use of the app to keep.");
        }

        await available.ShareAsync(command.Shares, cancellationToken).ConfigureAwait(false);
    }
}
