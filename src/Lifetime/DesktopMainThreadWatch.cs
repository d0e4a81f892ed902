using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>
/// Watches the main thread of the app, the one that starts it: posts to its synchronization context at an interval,
/// warns when a post has not run within the threshold, and notes when it answers again. A thread with no
/// synchronization context is not watched.
/// </summary>
public sealed class DesktopMainThreadWatch : IHostedService, IDisposable
{
    private readonly DesktopMainThreadWatchOptions _options;
    private readonly ILogger _logger;
    private readonly TimeProvider _clock;
    private readonly Lock _gate = new();
    private SynchronizationContext? _main;
    private ITimer? _timer;
    private long? _postedAt;
    private bool _stalled;

    /// <summary>Initializes the watch.</summary>
    public DesktopMainThreadWatch(IOptions<DesktopMainThreadWatchOptions> options, ILogger<DesktopMainThreadWatch>? logger = null, TimeProvider? clock = null)
    {
        ArgumentNullException.ThrowIfNull(options);
        _options = options.Value;
        _logger = logger ?? NullLogger<DesktopMainThreadWatch>.Instance;
        _clock = clock ?? TimeProvider.System;
    }

    /// <summary>Starts watching the thread this is called on.</summary>
    public Task StartAsync(CancellationToken cancellationToken)
    {
        _main = SynchronizationContext.Current;
        if (_main is not null)
        {
            _timer = _clock.CreateTimer(_ => Ask(), null, _options.Interval, _options.Interval);
        }

        return Task.CompletedTask;
    }

    /// <summary>Stops watching.</summary>
    public Task StopAsync(CancellationToken cancellationToken)
    {
        Dispose();
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public void Dispose() => Interlocked.Exchange(ref _timer, null)?.Dispose();

    private void Ask()
    {
        lock (_gate)
        {
            if (_postedAt is { } posted)
            {
                if (!_stalled && _clock.GetElapsedTime(posted) >= _options.Threshold)
                {
                    _stalled = true;
                    _logger.LogWarning("The main thread of the app has not answered for {Threshold}.", _options.Threshold);
                }

                return;
            }

            _postedAt = _clock.GetTimestamp();
        }

        _main!.Post(_ => Answered(), null);
    }

    private void Answered()
    {
        bool stalled;
        lock (_gate)
        {
            stalled = _stalled;
            _stalled = false;
            _postedAt = null;
        }

        if (stalled)
        {
            _logger.LogInformation("The main thread of the app answers again.");
        }
    }
}
