/*
 * Declares the two warnings that the JSON data file logs, one for an unreadable file moved aside
 * and one for a write that failed; the logging source generator supplies the partial method
 * bodies.
 */
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Storage;

/// <summary>
/// Log messages of a file of data, generated at compiling time.
/// </summary>
static partial class DesktopJsonFileLog
{
    /// <summary>
    /// Logged by the disk read once content that fails to parse or is not accepted has been moved
    /// to its timestamped name.
    /// </summary>
    [LoggerMessage(
        EventId = 1,
        Level = LogLevel.Warning,
        Message = "The file at {Path} could not be read, and was moved to {MovedTo}; its default is used in its place.")]
    public static partial void Unreadable(ILogger log, string path, string movedTo);

    /// <summary>
    /// Logged when a pending or disposing write throws anything but a cancellation, so the kept
    /// value stays pending.
    /// </summary>
    [LoggerMessage(
        EventId = 2,
        Level = LogLevel.Warning,
        Message = "The file at {Path} could not be written; its value is kept in memory, and the next writing writes it again.")]
    public static partial void Unwritten(ILogger log, string path);
}
