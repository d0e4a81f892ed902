using System.Diagnostics.CodeAnalysis;

using Jalronor.Sdk.Domain;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// The name a user saves a project under: trimmed, never blank and at most <see cref="MaximumLength"/> characters.
/// </summary>
public sealed record SavedProjectName
{
    /// <summary>At most how many characters a name has.</summary>
    public const int MaximumLength = 100;

    /// <summary>
    /// The characters that split a name into words for its <see cref="Initials"/>.
    /// </summary>
    private static readonly char[] Separators = ['-', '_', '.', ' ', '(', ')'];

    /// <summary>
    /// The constructor is private, so only TryParse makes names. Every instance is therefore
    /// trimmed, non-blank and at most MaximumLength long.
    /// </summary>
    private SavedProjectName(string value) => Value = value;

    /// <summary>The trimmed name.</summary>
    public string Value { get; }

    /// <summary>The first letters of the first two words of <see cref="Value"/>, or the first two letters of its only
    /// word, upper-cased.</summary>
    public string Initials
    {
        get
        {
            // Runs of separators leave no empty words: "My  Demo" gives "MD".
            var words = Value.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
            // "mux" gives "MU" and "x" gives "X". Value[..1] cannot fail, since Value is never
            // empty.
            var leading = words.Length >= 2
                ? words[0][..1] + words[1][..1]
                : words.Length == 1
                    ? words[0][..Math.Min(2, words[0].Length)]
                    : Value[..1]; // a name of separators only
            // Upper-casing is invariant, so the initials do not change with the user's culture.
            return leading.ToUpperInvariant();
        }
    }

    /// <summary>
    /// Tries reading the given <paramref name="text"/> as a name, else says why it is not one. The text is
    /// <see cref="string.Trim()"/>ed.
    /// </summary>
    public static bool TryParse(string? text, [NotNullWhen(true)] out SavedProjectName? name,
        [NotNullWhen(false)] out Error? error)
    {
        // A null counts as empty and so gives NameRequired. "  a  " is kept as "a".
        var trimmed = text?.Trim() ?? string.Empty;

        // The length is taken after trimming, in UTF-16 code units, so 101 of them is too long.
        error = trimmed.Length switch
        {
            0 => SavedProjectErrors.NameRequired(),
            > MaximumLength => SavedProjectErrors.NameTooLong(),
            _ => null,
        };
        name = error is null ? new SavedProjectName(trimmed) : null;
        return name is not null;
    }

    /// <summary>Whether this one is <paramref name="other"/>, case aside.</summary>
    public bool IsTheSameAs(SavedProjectName other)
    {
        ArgumentNullException.ThrowIfNull(other);
        return string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase);
    }

    /// <inheritdoc cref="Value"/>
    public override string ToString() => Value;
}
