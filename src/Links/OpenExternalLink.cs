using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Links;

// Hands an address to whatever the machine handles its scheme with.

/// <summary>External web link click — asks the host to open <see cref="Address"/> externally.</summary>
/// <param name="Address">The link's target.</param>
public sealed record OpenExternalLink(Uri Address) : ICommand;

/// <summary>
/// Hands an external link to the OS's handler for its scheme.
/// </summary>
internal sealed class OpenExternalLinkHandler : ICommandHandler<OpenExternalLink>
{
    private readonly IExternalLinks _links;

    public OpenExternalLinkHandler(IExternalLinks links) => _links = links;

    public async Task HandleAsync(OpenExternalLink command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        // A record allows a null Address despite its type, so it is checked before reaching the
        // link opener.
        ArgumentNullException.ThrowIfNull(command.Address);

        await _links.OpenAsync(command.Address, cancellationToken).ConfigureAwait(false);
    }
}
