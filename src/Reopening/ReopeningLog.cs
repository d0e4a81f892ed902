/*
 * Declares a source-generated warning for a settings section that could not be written, naming the
 * section and saying the kept values still apply.
 */
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Reopening;

internal static partial class ReopeningLog
{
    [LoggerMessage(
        EventId = 1,
        Level = LogLevel.Warning,
        Message =
            "The section {Section} of the settings could not be written; what was kept stays in force."
    )]
    public static partial void Unwritten(ILogger log, string section);
}
