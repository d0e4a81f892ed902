using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>
/// A version in the <c>major.minor.patch</c> form, with an optional pre-release tag and optional build metadata.
/// </summary>
/// <remarks>
/// Compares according to <c>https://semver.org</c>: the numbers first, and then the pre-release identifiers in
/// turn, where a tag that runs out of identifiers sorts below a longer one that begins the same way. So
/// <c>1.0.0-rc.10</c> sorts above <c>1.0.0-rc.9</c>, and both of them below <c>1.0.0</c>.
///
/// Build metadata after a <c>+</c> is accepted and then set aside, as the specification asks: it never makes one
/// version sort above another.
/// </remarks>
internal sealed class SemanticVersion : IComparable<SemanticVersion>
{
    private SemanticVersion(long major, long minor, long patch, IReadOnlyList<string> prerelease)
    {
        Major = major;
        Minor = minor;
        Patch = patch;
        Prerelease = prerelease;
    }

    public long Major { get; }

    public long Minor { get; }

    public long Patch { get; }

    /// <summary>
    /// The dot-separated pre-release identifiers, or none when the version has no pre-release tag.
    /// </summary>
    public IReadOnlyList<string> Prerelease { get; }

    /// <summary>
    /// Reads the version out of the text it is written as, or returns <c>false</c> when the text is none.
    /// </summary>
    public static bool TryParse(string text, out SemanticVersion? version)
    {
        version = null;
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        var value = text.Trim();

        // Build metadata first, because it is the last thing in the tag: everything after the first `+` belongs
        // to it, however many dots it holds. It may use a `-`, so it has to be cut off before looking for the
        // pre-release tag, or that `-` would be read as the start of one.
        var metadataStart = value.IndexOf('+', StringComparison.Ordinal);
        if (metadataStart >= 0)
        {
            // Build metadata may hold numeric identifiers with leading zeros, so "+001" is
            // accepted, unlike the same identifier in a pre-release tag.
            if (!AreIdentifiers(value[(metadataStart + 1)..], numericMayLeadWithZero: true))
            {
                return false;
            }
            value = value[..metadataStart];
        }

        IReadOnlyList<string> prerelease = [];
        // The first '-' starts the tag, and the tag keeps any later hyphens as part of its
        // identifiers, so "1.0.0-rc-1" has the single identifier "rc-1".
        var tagStart = value.IndexOf('-', StringComparison.Ordinal);
        if (tagStart >= 0)
        {
            var tag = value[(tagStart + 1)..];
            if (!AreIdentifiers(tag))
            {
                return false;
            }
            prerelease = tag.Split('.');
            value = value[..tagStart];
        }

        var parts = value.Split('.');
        if (parts.Length != 3 ||
            !TryNumber(parts[0], out var major) ||
            !TryNumber(parts[1], out var minor) ||
            !TryNumber(parts[2], out var patch))
        {
            return false;
        }

        version = new SemanticVersion(major, minor, patch, prerelease);
        return true;
    }

    public int CompareTo(SemanticVersion? other)
    {
        if (other is null)
        {
            return 1;
        }

        // Each number is compared as a whole value, so 1.10.0 sorts above 1.9.0.
        if (Major.CompareTo(other.Major) is not 0 and var major)
        {
            return major;
        }
        if (Minor.CompareTo(other.Minor) is not 0 and var minor)
        {
            return minor;
        }
        if (Patch.CompareTo(other.Patch) is not 0 and var patch)
        {
            return patch;
        }

        // With no pre-release tag on either side the two are equal; a tag on only one of them makes that one the
        // lesser.
        if (Prerelease.Count == 0 || other.Prerelease.Count == 0)
        {
            // The version without a tag is the greater one: 1.0.0 sorts above 1.0.0-rc.1.
            return (Prerelease.Count, other.Prerelease.Count) switch
            {
                (0, 0) => 0,
                (0, _) => 1,
                _ => -1,
            };
        }

        // When every identifier both tags hold agrees, the tag with more identifiers sorts above the other.
        for (var i = 0; i < Math.Min(Prerelease.Count, other.Prerelease.Count); i++)
        {
            if (CompareIdentifiers(Prerelease[i], other.Prerelease[i]) is not 0 and var identifier)
            {
                return identifier;
            }
        }

        // Every shared identifier agrees here, so the longer tag wins: 1.0.0-rc.1 sorts above
        // 1.0.0-rc.
        return Prerelease.Count.CompareTo(other.Prerelease.Count);
    }

    /// <summary>
    /// Tells two identifiers in step the way the specification asks: the numbered one is the lesser of them, and
    /// two numbers are the numbers they say, so <c>rc.10</c> comes after <c>rc.9</c>.
    /// </summary>
    private static int CompareIdentifiers(string left, string right)
    {
        // NumberStyles.None admits no sign, spaces or separators, so only a plain run of digits
        // counts as numbered.
        var leftNumbered = long.TryParse(left, NumberStyles.None, CultureInfo.InvariantCulture, out var leftNumber);
        var rightNumbered = long.TryParse(right, NumberStyles.None, CultureInfo.InvariantCulture, out var rightNumber);

        return (leftNumbered, rightNumbered) switch
        {
            (true, true) => leftNumber.CompareTo(rightNumber),
            (true, false) => -1,
            (false, true) => 1,
            (false, false) => string.CompareOrdinal(left, right),
        };
    }

    /// <summary>
    /// A part of a version number: plain digits, with no leading zero unless the number is that zero on its own.
    /// </summary>
    private static bool TryNumber(string text, out long number)
    {
        number = 0;
        // "0" passes but "01" is refused. The digit check comes first because NumberStyles.None
        // alone would still let "01" through.
        return text.Length > 0
               && (text.Length == 1 || text[0] != '0')
               && text.All(char.IsAsciiDigit)
               && long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out number);
    }

    /// <summary>
    /// The identifiers of a pre-release tag or of build metadata: letters, digits and hyphens, none of them empty.
    /// Only the pre-release tag reads a numeric identifier differently, with no leading zero.
    /// </summary>
    private static bool AreIdentifiers(string text, bool numericMayLeadWithZero = false)
    {
        bool IsIdentifier(string identifier) =>
            identifier.Length > 0
            && identifier.All(character => char.IsAsciiLetterOrDigit(character) || character == '-')
            && (numericMayLeadWithZero || !identifier.All(char.IsAsciiDigit) || identifier.Length == 1 || identifier[0] != '0');

        return text.Split('.').All(IsIdentifier);
    }
}
