using System.Net.Http.Headers;

namespace Jalronor.Sdk.Desktop.Files;

/// <summary>
/// Shapes names for a file offered to the person.
/// </summary>
public static class SuggestedFileName
{
    /// <summary>The longest name suggested.</summary>
    public const int MaxLength = 120;

    /// <summary>Longest accepted of an extension's letters and digits.</summary>
    private const int MaxExtensionLength = 10;

    /// <summary>The extension of every name not covered by a known one.</summary>
    private const string AnyExtension = ".bin";

    /// <summary>Characters a file name may not hold.</summary>
    private static readonly char[] Refused = ['<', '>', ':', '"', '/', '\\', '|', '?', '*'];

    /// <summary>Extensions, by the kinds of content they are named for.</summary>
    private static readonly Dictionary<string, string> Extensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ["application/json"] = ".json",
        ["text/json"] = ".json",
        ["application/xml"] = ".xml",
        ["text/xml"] = ".xml",
        ["text/html"] = ".html",
        ["text/plain"] = ".txt",
        ["text/csv"] = ".csv",
        ["application/pdf"] = ".pdf",
        ["image/png"] = ".png",
        ["image/jpeg"] = ".jpg",
        ["image/gif"] = ".gif",
        ["image/webp"] = ".webp",
        ["image/svg+xml"] = ".svg",
        ["application/zip"] = ".zip",
        ["application/jsonl"] = ".jsonl",
        ["application/x-ndjson"] = ".jsonl",
        ["application/x-jsonlines"] = ".jsonl",
    };

    /// <summary>
    /// A name to suggest to the person: cleaned, given an extension when it
    /// has none while the content's kind of media has one, and shortened to
    /// <see cref="MaxLength"/> with its extension kept at the end. A name
    /// keeps its own accepted extension.
    /// </summary>
    /// <param name="name">The name the content had.</param>
    /// <param name="mediaType">The kind of media the content is of, when
    /// known.</param>
    /// <returns>The name to offer, at most <see cref="MaxLength"/>
    /// long.</returns>
    public static string From(string name, string? mediaType)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);

        var cleaned = Cleaned(name);
        var extension = ExtensionIn(cleaned);
        var stem = cleaned;

        if (extension.Length == 0)
        {
            extension = ExtensionOf(mediaType);
        }
        else
        {
            // The name keeps its own extension over the media type's.
            stem = cleaned[..^extension.Length];
        }

        // For example, a 130-character stem with ".json" is cut to 115 characters, giving 120 in
        // all with ".json" kept.
        if (stem.Length + extension.Length > MaxLength)
        {
            // At least one character of stem is kept even when the extension alone reaches the
            // limit.
            stem = stem[..Math.Max(1, MaxLength - extension.Length)];
        }

        // With an extension longer than the limit less one, stem and extension still exceed
        // MaxLength, so the joined name is cut here; the cut then falls inside the extension.
        return (stem + extension)[..Math.Min(MaxLength, stem.Length + extension.Length)];
    }

    /// <summary>
    /// The file name a content-disposition header names, cleaned.
    /// </summary>
    /// <param name="header">The content-disposition header's value: absent
    /// names none.</param>
    /// <returns>The name named, cleaned; or null where the header named
    /// none.</returns>
    public static string? FromContentDisposition(string? header)
    {
        if (string.IsNullOrWhiteSpace(header)
            || !ContentDispositionHeaderValue.TryParse(header, out var disposition))
        {
            return null;
        }

        // The RFC 5987 form, FileNameStar, is preferred over the plain name, whose quotes are
        // stripped.
        var named = !string.IsNullOrEmpty(disposition.FileNameStar)
            ? disposition.FileNameStar
            : disposition.FileName?.Trim('"');

        // A named path keeps only its last segment, whichever slash
        // separates it.
        var file = named?[(named.LastIndexOfAny(['/', '\\']) + 1)..];

        // A name ending in a slash leaves nothing after it and names no file.
        return string.IsNullOrWhiteSpace(file) ? null : Cleaned(file);
    }

    /// <summary>The name without its characters no file name accepts.</summary>
    private static string Cleaned(string name)
    {
        var characters = name.Trim().ToCharArray();
        for (var at = 0; at < characters.Length; at++)
        {
            // Control characters are replaced as well as the listed ones, so a name keeps its
            // length.
            if (char.IsControl(characters[at]) || Array.IndexOf(Refused, characters[at]) >= 0)
            {
                characters[at] = '_';
            }
        }

        var result = new string(characters);

        // A name of dots alone would be cut to nothing; its dots become
        // underscores instead.
        if (result.All(character => character == '.'))
        {
            return result.Replace('.', '_');
        }

        // Trailing dots and spaces are dropped, as Windows drops them from file names.
        var cleaned = result.TrimEnd('.', ' ');
        // A name trimmed to nothing becomes a single underscore, so a name is never empty.
        return cleaned.Length > 0 ? cleaned : "_";
    }

    /// <summary>
    /// The extension in a name, dot included: of plain letters and digits,
    /// at most <see cref="MaxExtensionLength"/> long. Else empty.
    /// </summary>
    /// <remarks>
    /// The last dot splits a name. An extension of digits alone, or a v
    /// followed by digits, reads as a number or a version and is not one.
    /// </remarks>
    private static string ExtensionIn(string name)
    {
        var extension = Path.GetExtension(name);
        var bare = extension.Length > 0 ? extension[1..] : string.Empty;

        // For example, "notes.txt" yields ".txt", while "build.2024", "app.v2" and "x.tar-gz"
        // yield none.
        return bare.Length is > 0 and <= MaxExtensionLength
            && bare.All(char.IsAsciiLetterOrDigit)
            && !bare.All(char.IsAsciiDigit)
            && !((bare[0] == 'V' || bare[0] == 'v')
                && bare.Length > 1
                && bare[1..].All(char.IsAsciiDigit))
            ? extension
            : string.Empty;
    }

    /// <summary>The extension a media type is known by, else
    /// <see cref="AnyExtension"/>.</summary>
    private static string ExtensionOf(string? mediaType)
    {
        // Parameters such as "; charset=utf-8" are dropped; a null type finds nothing and falls to
        // AnyExtension.
        var type = mediaType?.Split(';')[0].Trim() ?? string.Empty;

        // Structured-syntax suffixes map to their base format, so "application/ld+json" gives
        // ".json".
        return Extensions.TryGetValue(type, out var extension)
            ? extension
            : type.EndsWith("+json", StringComparison.OrdinalIgnoreCase)
                ? ".json"
                : type.EndsWith("+xml", StringComparison.OrdinalIgnoreCase)
                    ? ".xml"
                    : AnyExtension;
    }
}
