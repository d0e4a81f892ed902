using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>
/// Checks the release channel the desktop app is of against the Feed's manifest of updates,
/// and offers the update when it names a version newer than the one running. A failure to
/// reach the manifest or to read it is logged and answered as no update rather than
/// raised: the app is simply not offered an update it cannot be sure of.
/// </summary>
public sealed class ManifestDesktopUpdates : IDesktopUpdates
{
    /// <summary>
    /// Names the <see cref="HttpClient"/> the manifest and the policy of updates are read
    /// with.
    /// </summary>
    public const string HttpClientName = "Jalronor.Sdk.Desktop.Updates";

    /// <summary>The manifest of the releases on the stable channel, relative to the Feed.</summary>
    public const string ManifestPath = "macos/manifest.json";

    /// <summary>
    /// The manifest of the releases on the beta channel, relative to the Feed: the one the
    /// app reads when it is on the beta channel.
    /// </summary>
    public const string BetaManifestPath = "macos/beta/manifest.json";

    private readonly IHttpClientFactory _clients;
    private readonly DesktopUpdatesOptions _options;
    private readonly ILogger<ManifestDesktopUpdates> _logger;
    private readonly IDesktopUpdateChannelSource _channel;
    private readonly DesktopUpdatePolicy _policy;

    public ManifestDesktopUpdates(
        IHttpClientFactory clients, IOptions<DesktopUpdatesOptions> options,
        ILogger<ManifestDesktopUpdates> logger, IDesktopUpdateChannelSource channel)
    {
        ArgumentNullException.ThrowIfNull(clients);
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(logger);
        ArgumentNullException.ThrowIfNull(channel);

        _clients = clients;
        _options = options.Value;
        _logger = logger;
        _channel = channel;
        // The policy shares this instance's client factory, options and logger, so its warnings
        // are logged under this class's category.
        _policy = new DesktopUpdatePolicy(clients, _options, logger);
    }

    /// <summary>
    /// Reads the manifest of the app's channel and offers the newer version it names, to
    /// be downloaded from the package's address the manifest names; whether the update is
    /// mandatory is read from the policy of updates.
    /// </summary>
    public async Task<DesktopUpdate?> CheckAsync(CancellationToken cancellationToken)
    {
        var feed = _options.FeedAddress();
        // The options are read as the policy reads them, so both agree on when there is nothing to
        // check.
        if (feed is null || !SemanticVersion.TryParse(_options.CurrentVersion, out var current))
        {
            return null;
        }

        var channel = await _channel.ReadAsync(cancellationToken).ConfigureAwait(false);
        // Any channel other than Beta reads the stable manifest.
        var manifest = channel == DesktopUpdateChannel.Beta
            ? BetaManifestPath
            : ManifestPath;

        var address = new Uri(feed, manifest);
        var release = await ReadAsync(address, cancellationToken).ConfigureAwait(false);
        if (release is null)
        {
            return null;
        }

        // Both a parsable version and an absolute package address are needed; a manifest lacking
        // either offers nothing.
        if (!SemanticVersion.TryParse(release.Version, out var version)
            || !Uri.TryCreate(release.Url, UriKind.Absolute, out var package))
        {
            _logger.LogWarning(
                "The manifest of updates at {Manifest} names no semantic version and absolute "
                + "package address, so the desktop app is not offered an update.", address);
            return null;
        }

        // A release equal to or older than the one running is not offered, so a manifest that lags
        // behind never offers a downgrade.
        if (version.CompareTo(current) <= 0)
        {
            return null;
        }

        // The Version is the manifest's string as written, not one rebuilt from the parsed
        // version.
        var update = new DesktopUpdate
        {
            Version = release.Version,
            Mode = DesktopUpdateMode.Download,
            PackageUri = package,
            Notes = ReleaseNotes.Of(release.Notes),
        };
        // The policy is read with a second request only once an update is to be offered; failing
        // to read it leaves the update offered but not mandatory.
        return update with { Mandatory = await _policy.RequiresUpdateAsync(cancellationToken).ConfigureAwait(false) };
    }

    /// <summary>
    /// The desktop releases are downloaded so that a person can install them, so applying
    /// one is refused.
    /// </summary>
    public Task ApplyAsync(
        DesktopUpdate update, IProgress<int>? progress,
        Func<CancellationToken, Task<bool>> mayRestart, CancellationToken cancellationToken)
    {
        // The arguments are checked first, so a null one is reported as such rather than by the
        // refusal below.
        ArgumentNullException.ThrowIfNull(update);
        ArgumentNullException.ThrowIfNull(mayRestart);

        throw new InvalidOperationException(
            $"The update {update.Version} is of {update.Mode}, which the person installs from its "
            + $"{nameof(DesktopUpdate.PackageUri)}: only an update of {DesktopUpdateMode.ApplyInPlace} "
            + "is applied by the app.");
    }

    // Reads the manifest; a manifest that is missing, unreadable or unreachable is logged
    // and answered as none, so that the desktop app simply offers no update.
    private async Task<Manifest?> ReadAsync(Uri address, CancellationToken cancellationToken)
    {
        try
        {
            using var client = _clients.CreateClient(HttpClientName);
            using var response = await client.GetAsync(address, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning(
                    "The manifest of updates at {Manifest} answered {Status}, so the desktop app is not "
                    + "offered an update.", address, (int)response.StatusCode);
                return null;
            }
            // JSON null reads as null; raising a JsonException gives it the same warning as
            // invalid JSON.
            return await response.Content.ReadFromJsonAsync<Manifest>(cancellationToken).ConfigureAwait(false)
                ?? throw new JsonException("The manifest is empty.");
        }
        catch (JsonException exception)
        {
            _logger.LogWarning(
                exception, "The manifest of updates at {Manifest} is not valid JSON, so the desktop "
                + "app is not offered an update.", address);
        }
        catch (Exception exception) when (
            exception is HttpRequestException
            || (exception is OperationCanceledException && !cancellationToken.IsCancellationRequested))
        {
            // Only a transport failure or a cancellation the caller did not ask for, such as the
            // client's timeout, is answered as no update; other exceptions propagate.
            _logger.LogWarning(
                exception, "The manifest of updates at {Manifest} could not be reached, so the desktop "
                + "app is not offered an update.", address);
        }
        return null;
    }

    private sealed record Manifest
    {
        [JsonPropertyName("version")]
        public string? Version { get; init; }

        [JsonPropertyName("url")]
        public string? Url { get; init; }

        [JsonPropertyName("notes")]
        public string? Notes { get; init; }
    }
}
