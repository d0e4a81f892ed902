using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>
/// Reads the policy of updates of the desktop Feed: a <c>policy.json</c> kept beside the
/// releases, which names the <see cref="Policy.MinimumVersion"/>, the first version of
/// the app that no older version may keep on using, so that an update is forced rather
/// than merely offered.
/// </summary>
internal sealed class DesktopUpdatePolicy
{
    /// <summary>The policy of updates's address, relative to the Feed.</summary>
    public const string PolicyPath = "policy.json";

    private readonly IHttpClientFactory _clients;
    private readonly DesktopUpdatesOptions _options;
    private readonly ILogger _logger;

    public DesktopUpdatePolicy(
        IHttpClientFactory clients, DesktopUpdatesOptions options, ILogger logger)
    {
        ArgumentNullException.ThrowIfNull(clients);
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(logger);

        _clients = clients;
        _options = options;
        _logger = logger;
    }

    /// <summary>
    /// Whether the version running is older than the minimum version the policy names:
    /// a failure to read the policy is logged and treated as one that names no minimum,
    /// so that an error alone does not turn an update into a mandatory one.
    /// </summary>
    public async Task<bool> RequiresUpdateAsync(CancellationToken cancellationToken)
    {
        var feed = _options.FeedAddress();
        // An unconfigured or non-absolute Feed, or a running version that does not parse, leaves
        // nothing to compare, so no update is mandatory.
        if (feed is null || !SemanticVersion.TryParse(_options.CurrentVersion, out var current))
        {
            return false;
        }

        var address = new Uri(feed, PolicyPath);
        var policy = await ReadAsync(address, cancellationToken).ConfigureAwait(false);
        if (policy is null)
        {
            return false;
        }

        if (!SemanticVersion.TryParse(policy.MinimumVersion, out var minimum))
        {
            _logger.LogWarning(
                "The policy of updates at {Policy} names no semantic minimumVersion, so "
                + "no update is mandatory.", address);

            return false;
        }

        // Only a version strictly older than the minimum is forced; running the minimum itself is
        // not.
        return current.CompareTo(minimum) < 0;
    }

    private async Task<Policy?> ReadAsync(Uri address, CancellationToken cancellationToken)
    {
        try
        {
            using var client = _clients.CreateClient(ManifestDesktopUpdates.HttpClientName);
            using var response = await client.GetAsync(address, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning(
                    "The policy of updates at {Policy} answered {Status}, so no update is "
                    + "mandatory.", address, (int)response.StatusCode);

                return null;
            }
            // A body of JSON null reads as null; raising it as a JsonException gives it the same
            // warning as invalid JSON.
            return await response.Content.ReadFromJsonAsync<Policy>(cancellationToken).ConfigureAwait(false)
                ?? throw new JsonException("The policy is empty.");
        }
        catch (JsonException exception)
        {
            _logger.LogWarning(
                exception, "The policy of updates at {Policy} is not valid JSON, so no update is "
                + "mandatory.", address);
        }
        catch (Exception exception) when (
            exception is HttpRequestException
            || (exception is OperationCanceledException && !cancellationToken.IsCancellationRequested))
        {
            // This is reached only for an HttpRequestException or a cancellation the caller did
            // not ask for, such as the client's timeout; a cancellation the caller asked for, and
            // any other exception, propagates.
            _logger.LogWarning(
                exception, "The policy of updates at {Policy} could not be reached, so no update "
                + "is mandatory.", address);
        }
        return null;
    }

    private sealed record Policy
    {
        [JsonPropertyName("minimumVersion")]
        public string? MinimumVersion { get; init; }
    }
}
