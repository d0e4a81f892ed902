/*
 * Declares two warning log messages, with bodies generated from their attributes: one for a kept
 * welcome file that could not be deleted, one for markup too large to keep.
 */
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Welcome
{
    internal static partial class LastWelcomeLog
    {
        [LoggerMessage(EventId = 1, Level = LogLevel.Warning,
            Message = "The file at {Path} could not be deleted; the welcome screen kept in it stays.")]
        public static partial void Undeleted(ILogger log, string path);

        /// <summary>
        /// Limit receives the size cap, not the markup's actual size.
        /// </summary>
        [LoggerMessage(EventId = 2, Level = LogLevel.Warning,
            Message = "The welcome screen takes more than {Limit} bytes and was not kept; the one kept before stays.")]
        public static partial void TooLarge(ILogger log, int limit);
    }
}
