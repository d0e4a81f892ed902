using System.Diagnostics;
using Jalronor.Sdk.Desktop.Links;

namespace Jalronor.Sdk.Desktop.Preview;

/// <summary>
/// The external links of a <strong>preview</strong>: the operating system itself opens the address of the link through its shell.
/// </summary>
public sealed class ShellExternalLinks : IExternalLinks
{
    /// <summary>Opens the address of the link with the default handler of the operating system.</summary>
    public Task OpenAsync(Uri address, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(address);
        cancellationToken.ThrowIfCancellationRequested();
        return Task.Run(() =>
        {
            // AbsoluteUri passes the escaped form of the address, and UseShellExecute hands it to
            // the system's default handler rather than running it as a program.
            var start = new ProcessStartInfo(address.AbsoluteUri) { UseShellExecute = true };
            // The process handle is disposed at once; the handler is not waited on, and a null
            // handle for an already running handler is fine.
            using var process = Process.Start(start);
        }, cancellationToken);
    }
}
