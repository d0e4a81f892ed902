using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>
/// The logging of <see cref="WindowArrangementFile"/>: an earlier geometry that could not be brought
/// in, and arrangements that could not be written.
/// </summary>
internal static partial class WindowArrangementFileLog
{
	/// <summary>
	/// Neither failure is thrown. Each is logged as a warning and the application goes on with what
	/// it has.
	/// </summary>
	[LoggerMessage(EventId = 1, Level = LogLevel.Warning,
		Message = "The arrangements of before could not be brought into {Path} ({Failure}); the declared one is used.")]
	public static partial void EarlierUnreadable(ILogger log, string path, string failure);

	/// <summary>
	/// Raised for a failed write during a burst, a disposal or bringing the arrangement in, never
	/// for UpdateAsync.
	/// </summary>
	[LoggerMessage(EventId = 2, Level = LogLevel.Warning,
		Message = "The arrangements could not be written into {Path}; they are used unwritten.")]
	public static partial void Unwritten(ILogger log, string path);
}
