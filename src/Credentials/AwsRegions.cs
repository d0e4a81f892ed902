using System.Text.RegularExpressions;

namespace Jalronor.Sdk.Desktop.Credentials;

/// <summary>The codes of AWS regions.</summary>
public static partial class AwsRegions
{
    /// <summary>Whether <paramref name="region"/> is written as a region code, such as <c>eu-west-1</c> or <c>us-gov-east-1</c>.</summary>
    public static bool IsRegion(string region)
    {
        ArgumentNullException.ThrowIfNull(region);
        return Code().IsMatch(region);
    }

    [GeneratedRegex("^[a-z]{2}(-[a-z]+)+-[0-9]{1,2}$", RegexOptions.CultureInvariant)]
    private static partial Regex Code();
}
