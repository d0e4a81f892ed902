using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Jalronor.Sdk.Desktop.Welcome
{
    /// <summary>
    /// The welcome the client kept last time, in a local JSON file named
    /// <see cref="FileName"/>, marked with the version that wrote it. Only a
    /// welcome written by the version running now is read back.
    /// </summary>
    internal sealed class LastWelcomeStore
    {
        /// <summary>An empty welcome, with no markup, no classes and no version.</summary>
        public static LastWelcome Nothing { get; } = new LastWelcome { Html = string.Empty, RootClasses = string.Empty, Version = string.Empty };
        private readonly DesktopJsonFile<LastWelcome> _file;
        private readonly IOptions<DesktopUpdatesOptions> _options;
        private readonly ILogger<LastWelcomeStore> _log;

        /// <summary>The name of the JSON file holding the markup, its classes and the version that built them.</summary>
        public const string FileName = "last-welcome.json";

        /// <summary>
        /// 512 KiB, counted in UTF-8 bytes of the markup alone, not of the whole JSON file.
        /// </summary>
        private const int MaximumHtmlBytes = KeepLastWelcome.MaximumHtmlBytes;

        public LastWelcomeStore(DesktopJsonFile<LastWelcome> file, IOptions<DesktopUpdatesOptions> options, ILogger<LastWelcomeStore> log)
        {
            _file = file;
            _options = options;
            _log = log;
        }

        /// <summary>
        /// Whether a welcome is taken for one: it has markup, classes
        /// (possibly empty) and the version that built them.
        /// </summary>
        public static bool Accepts(LastWelcome welcome)
            => !string.IsNullOrWhiteSpace(welcome.Html) && welcome.RootClasses is not null && !string.IsNullOrWhiteSpace(welcome.Version);

        /// <summary>
        /// The welcome kept in this profile, only if written by the version
        /// that is running. One that is missing, was moved aside on reading,
        /// or is from another version is reported as if there were none.
        /// </summary>
        public async Task<LastWelcome?> ReadOfTheVersionRunningAsync(CancellationToken cancellationToken)
        {
            var reading = await _file.ReadAsync(cancellationToken).ConfigureAwait(false);
            // Versions compare ordinally, so "1.2" and "1.2.0" or a case difference count as
            // different and the welcome is dropped.
            if (reading is { Missing: false, MovedAside: null } && string.Equals(reading.Value.Version, VersionRunning, StringComparison.Ordinal))
            {
                return reading.Value;
            }
            return null;
        }

        /// <summary>
        /// Keeps the welcome with the running version. Nothing is kept when
        /// the markup is empty, the running version is unknown, or the markup
        /// is larger than the size limit, which is logged.
        /// </summary>
        public void Keep(string html, string rootClasses)
        {
            // Without a running version the file could never be read back, since reading needs an
            // exact version match.
            if (string.IsNullOrWhiteSpace(html) || VersionRunning is not { } version)
            {
                return;
            }
            // The length check runs first and skips the byte count for strings already too long;
            // UTF-8 never takes fewer bytes than UTF-16 chars, so a string over the limit in chars
            // is over it in bytes too.
            if (html.Length > MaximumHtmlBytes || System.Text.Encoding.UTF8.GetByteCount(html) > MaximumHtmlBytes)
            {
                LastWelcomeLog.TooLarge(_log, MaximumHtmlBytes);
                return;
            }
            _file.Keep(new LastWelcome { Html = html, RootClasses = rootClasses, Version = version });
        }

        public async Task ForgetAsync(CancellationToken cancellationToken)
        {
            try
            {
                // Only IO and access failures are caught; cancellation and other errors still
                // reach the caller.
                await _file.DeleteAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                LastWelcomeLog.Undeleted(_log, _file.FullPath);
            }
        }

        private string? VersionRunning
        {
            get
            {
                var version = _options.Value.CurrentVersion;
                // A blank configured version is treated as unknown, so nothing is kept and nothing
                // read back matches it.
                return version is { } && !string.IsNullOrWhiteSpace(version) ? version : null;
            }
        }
    }
}
