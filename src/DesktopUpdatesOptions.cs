using Jalronor.Sdk.Composition.Settings;
using Jalronor.Sdk.Desktop.Updates;
using Microsoft.Extensions.Options;

namespace Jalronor.Sdk.Desktop;

/// <summary>
/// The bindable options of checking a desktop application for updates, bound
/// from its 'DesktopUpdates' configuration section and checked by
/// <see cref="DesktopUpdatesOptionsValidator"/>.
/// </summary>
[Setting(Excluded = true)]
public sealed class DesktopUpdatesOptions
{
    /// <summary>
    /// The name of the configuration section of these options.
    /// </summary>
    public const string SectionName = "DesktopUpdates";

    /// <summary>
    /// The address of the bucket of versions of the desktop application
    /// published as releases. Absent when no versions are published.
    /// </summary>
    public Uri? Feed { get; set; } = default!;

    /// <summary>
    /// The version of the desktop application running, such as "1.4.0" — what
    /// a version published to the feed is compared to.
    /// </summary>
    public string? CurrentVersion { get; set; } = default!;

    /// <summary>
    /// The channel of updates offered to the application running.
    /// </summary>
    public DesktopUpdateChannel Channel { get; set; }
}

/// <summary>
/// Checks <see cref="DesktopUpdatesOptions"/>: whether its channel is one of
/// the channels of updates, whether its feed is an absolute address, and
/// whether there is a version beside a feed to be compared to.
/// </summary>
public sealed class DesktopUpdatesOptionsValidator : IValidateOptions<DesktopUpdatesOptions>
{
    /// <inheritdoc/>
    public ValidateOptionsResult Validate(string? name, DesktopUpdatesOptions options)
    {
        // Null options fail loudly rather than passing as an empty configuration.
        ArgumentNullException.ThrowIfNull(options);

        // Enum.IsDefined catches a numeric value bound from configuration that names no member,
        // such as "7", which the binder would otherwise store as is.
        if (!Enum.IsDefined(options.Channel))
        {
            return ValidateOptionsResult.Fail(
                $"The {DesktopUpdatesOptions.SectionName}:{nameof(DesktopUpdatesOptions.Channel)} option is not one " +
                $"of the channels of updates: {string.Join(", ", Enum.GetNames<DesktopUpdateChannel>())}.");
        }

        // An empty original string counts as no feed rather than a relative one, so an empty
        // configured value passes here and is then treated by the version check as absent.
        if (options.Feed is { IsAbsoluteUri: false, OriginalString: { Length: > 0 } } address)
        {
            return ValidateOptionsResult.Fail(
                $"The {DesktopUpdatesOptions.SectionName}:{nameof(DesktopUpdatesOptions.Feed)} option " +
                $"'{options.Feed}' is not an absolute address of the bucket of versions.");
        }

        const string currentVersion =
            $"{DesktopUpdatesOptions.SectionName}:{nameof(DesktopUpdatesOptions.CurrentVersion)}";

        if (string.IsNullOrWhiteSpace(options.CurrentVersion))
        {
            // A missing version is accepted only when FeedAddress() yields no feed; with a feed
            // there is nothing to compare a published version to, so it fails.
            return options.FeedAddress() is null
                ? ValidateOptionsResult.Success
                : ValidateOptionsResult.Fail(
                    $"The {currentVersion} option is required beside a {nameof(DesktopUpdatesOptions.Feed)}, since it is " +
                    "what a version published to the feed is compared to.");
        }

        // The first failure wins: a bad channel or relative feed is reported before the version is
        // looked at, so only one message comes back at a time.
        return SemanticVersion.TryParse(options.CurrentVersion!, out _)
            ? ValidateOptionsResult.Success
            : ValidateOptionsResult.Fail(
                $"The {currentVersion} option '{options.CurrentVersion}' is not a semantic version, such as '1.4.0'.");
    }
}
