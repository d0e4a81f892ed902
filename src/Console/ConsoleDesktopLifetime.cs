using Jalronor.Sdk.Desktop.Lifetime;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Console;

/// <summary>The life of a console app: a close runs the end once, then ends the process with exit code 0.</summary>
/// <param name="process">The process ended.</param>
/// <param name="logger">Where the close is noted.</param>
/// <param name="end">What ends with the app, such as its data folder.</param>
public sealed class ConsoleDesktopLifetime(IConsoleProcess process, ILogger<ConsoleDesktopLifetime> logger, Action end) : IDesktopLifetime
{
    private readonly IConsoleProcess _process = process ?? throw new ArgumentNullException(nameof(process));
    private readonly ILogger<ConsoleDesktopLifetime> _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    private Action? _end = end ?? throw new ArgumentNullException(nameof(end));

    /// <inheritdoc />
    public Task<bool> RequestCloseAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (Interlocked.Exchange(ref _end, null) is { } end)
        {
            _logger.LogInformation("The app was asked to close, which ends the process.");
            end();
            _process.Exit(0);
        }

        return Task.FromResult(true);
    }
}
