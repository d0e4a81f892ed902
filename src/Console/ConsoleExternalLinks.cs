using Jalronor.Sdk.Desktop.Links;

namespace Jalronor.Sdk.Desktop.Console;

/// <summary>Prints an address for the person to open; starts no program.</summary>
/// <param name="process">Where the address is printed.</param>
public sealed class ConsoleExternalLinks(IConsoleProcess process) : IExternalLinks
{
    private readonly IConsoleProcess _process = process ?? throw new ArgumentNullException(nameof(process));

    /// <inheritdoc />
    public Task OpenAsync(Uri address, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(address);
        cancellationToken.ThrowIfCancellationRequested();
        _process.WriteLine("Open " + address.AbsoluteUri);
        return Task.CompletedTask;
    }
}
