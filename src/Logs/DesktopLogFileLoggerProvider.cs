using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Logs;

// Sends what an app writes to its ILogger on to the log file.

// One entry: UTC instant, level, category and message on one line, then
// the exception, if any, with its line endings normalised.
internal static class DesktopLogEntry
{
    public static string Format(
        DateTimeOffset instant, LogLevel level, string category, string message, Exception? exception)
    {
        // Invariant culture with a literal Z keeps the stamp the same on any machine, e.g.
        // 2024-05-01T09:30:00.250Z.
        var stamp = instant.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture);
        var entry = $"{stamp} [{level}] {category}: {message}\n";
        // Exceptions carry the OS's line endings; normalising to \n keeps every entry in the file
        // alike.
        return exception is null ? entry : entry + exception.ToString().ReplaceLineEndings("\n") + "\n";
    }
}

// Add this provider to an app's ILoggingBuilder and the entries its
// loggers write reach the file. It also writes the process's unobserved
// task exceptions and unhandled exceptions.
internal sealed class DesktopLogFileLoggerProvider : ILoggerProvider
{
    // The categories the process's own handlers file under.
    private const string UnobservedCategory = "TaskScheduler.UnobservedTaskException";
    private const string UnhandledCategory = "AppDomain.UnhandledException";

    // Nulled at Dispose — everything the provider still receives after
    // that is dropped.
    private volatile DesktopLogWriter? _writer;
    private volatile TimeProvider? _clock;

    public DesktopLogFileLoggerProvider(DesktopLogWriter writer, TimeProvider clock)
    {
        ArgumentNullException.ThrowIfNull(writer);
        ArgumentNullException.ThrowIfNull(clock);
        _writer = writer;
        _clock = clock;

        // Each provider signs up for the process-wide exception events as it is built; Dispose
        // signs it off.
        DesktopUnhandledExceptions.Tell(this);
    }

    // True once this provider has been disposed — every write after is dropped.
    private bool Disposed => _writer is null;

    /// <inheritdoc />
    public ILogger CreateLogger(string categoryName) => new FileLogger(this, categoryName);

    /// <inheritdoc />
    public void Dispose()
    {
        DesktopUnhandledExceptions.Forget(this);
        // The writer is cleared first of the two read in Write, so a write racing Dispose either
        // sees both or drops out.
        _writer = null;
        _clock = null;
    }

    // An unobserved task exception is an error whatever level its logger runs at.
    public void Unobserved(Exception exception) =>
        Write(LogLevel.Error, UnobservedCategory, "A task failed and nobody observed its exception.", exception);

    // An unhandled exception ends the process, so the entry is written on
    // this thread before it returns.
    public void Unhandled(Exception exception)
    {
        // Writes synchronously through WriteNow; a burst or an off-thread write might not run
        // before the process dies.
        if (_writer is not { } writer || _clock is not { } clock) return;

        writer.WriteNow(DesktopLogEntry.Format(
            clock.GetUtcNow(), LogLevel.Critical, UnhandledCategory,
            "An exception nobody handled is ending the app.", exception));
    }

    private void Write(LogLevel level, string category, string message, Exception? exception)
    {
        // Copies both fields to locals, so a Dispose between the check and the write can't null
        // them mid-call.
        if (_writer is not { } writer || _clock is not { } clock) return;

        // Errors and worse are written at once; the rest wait for the burst.
        writer.Write(DesktopLogEntry.Format(clock.GetUtcNow(), level, category, message, exception),
            atOnce: level >= LogLevel.Error);
    }

    private sealed class FileLogger : ILogger
    {
        private DesktopLogFileLoggerProvider _provider;
        private string _category;

        public FileLogger(DesktopLogFileLoggerProvider provider, string category)
        {
            _provider = provider;
            _category = category;
        }

        // No scopes.
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        /// <summary>
        /// None is already above Information, so the second test keeps it out; after Dispose
        /// nothing is enabled, and formatter is never called.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) =>
            // Trace and Debug stay out of the file.
            logLevel >= LogLevel.Information && logLevel != LogLevel.None && !_provider.Disposed;

        // The entry writes only what the formatter produces.
        public void Log<TState>(
            LogLevel logLevel, EventId eventId, TState state, Exception? exception,
            Func<TState, Exception?, string> formatter)
        {
            ArgumentNullException.ThrowIfNull(formatter);
            if (!IsEnabled(logLevel)) return;

            // The formatter is called only once the level passes, so disabled levels cost no
            // formatting.
            _provider.Write(logLevel, _category, formatter(state, exception), exception);
        }
    }
}

// Listens to the process's unhandled and unobserved task exceptions and
// passes them to every provider not yet disposed. The two static events are
// subscribed once per process, however many providers come and go.
internal static class DesktopUnhandledExceptions
{
    private static readonly Lock Gate = new();

    // The providers not yet disposed.
    private static System.Collections.Immutable.ImmutableArray<DesktopLogFileLoggerProvider> _told = System.Collections.Immutable.ImmutableArray<DesktopLogFileLoggerProvider>.Empty;
    private static bool _watching;

    public static void Tell(DesktopLogFileLoggerProvider provider)
    {
        lock (Gate)
        {
            _told = _told.Add(provider);
            // Every provider is added, but only the first one ever subscribes the handlers.
            if (_watching) return;

            // Set under the gate, so the events are subscribed only once.
            _watching = true;
        }

        // Subscribed outside the gate; each handler takes a fresh snapshot when it fires, so
        // providers added later are reached.
        AppDomain.CurrentDomain.UnhandledException += (_, unhandled) =>
        {
            // The exception object can be a non-Exception thrown from other languages; those are
            // skipped.
            if (unhandled.ExceptionObject is not Exception exception) return;
            foreach (var told in Told()) told.Unhandled(exception);
        };
        TaskScheduler.UnobservedTaskException += (_, unobserved) =>
        {
            foreach (var told in Told()) told.Unobserved(unobserved.Exception);
        };
    }

    public static void Forget(DesktopLogFileLoggerProvider provider)
    {
        // Removing a provider never unsubscribes the events; with no providers left, the handlers
        // walk an empty array.
        lock (Gate) _told = _told.Remove(provider);
    }

    // The handlers walk a snapshot, outside the gate.
    private static System.Collections.Immutable.ImmutableArray<DesktopLogFileLoggerProvider> Told()
    {
        lock (Gate) return _told;
    }
}
