using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Desktop.Lifetime;

namespace Jalronor.Sdk.Desktop.Welcome
{
    /// <summary>
    /// Startup work. The welcome the client kept in the previous execution
    /// is read back, only if from the version running now, and handed to the
    /// service that serves it. A missing or unreadable store is as if it had
    /// never been made.
    /// </summary>
    internal sealed class LastWelcomeReading : IDesktopStartupWork
    {
        private readonly LastWelcomeStore _store;
        private readonly LastWelcomeAtStart _atStart;

        public LastWelcomeReading(LastWelcomeStore store, LastWelcomeAtStart atStart)
        {
            _store = store;
            _atStart = atStart;
        }

        public async Task RunAsync(CancellationToken cancellationToken)
        {
            // A null result covers a missing file, one moved aside on reading, or one from another
            // version; startup then serves nothing kept.
            var welcome = await _store.ReadOfTheVersionRunningAsync(cancellationToken).ConfigureAwait(false);
            if (welcome is not null)
            {
                // Only a welcome of the running version reaches the start service, so markup built
                // by another version is never shown.
                _atStart.Read(welcome);
            }
        }
    }
}
