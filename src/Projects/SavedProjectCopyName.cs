using System.Globalization;
using System.Resources;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// The name to give a copy of a saved project.
/// </summary>
public static class SavedProjectCopyName
{
    /// <summary>
    /// The base name must match the embedded resources. Lookups for a culture without its own texts
    /// fall back along the culture's parents.
    /// </summary>
    private static readonly ResourceManager Texts =
        new("Jalronor.Sdk.Desktop.Resources.Projects.SavedProjectCopyName", typeof(SavedProjectCopyName).Assembly);

    /// <summary>
    /// The name of a copy of the project called <paramref name="original"/> that is not among the
    /// <paramref name="taken"/> ones, trying the unnumbered one first and numbered ones upward from there;
    /// <paramref name="culture"/> gives the language of the suffix. The original is cut short where needed so the
    /// suffix always fits.
    /// </summary>
    public static SavedProjectName Of(SavedProjectName original, IReadOnlyCollection<SavedProjectName> taken,
        CultureInfo culture)
    {
        ArgumentNullException.ThrowIfNull(original);
        ArgumentNullException.ThrowIfNull(taken);
        ArgumentNullException.ThrowIfNull(culture);

        // Number 1 uses the unnumbered format and 2 upward the numbered one. With the first and
        // the 2 taken, the 3 comes back.
        var number = 1;
        while (true)
        {
            var candidate = Numbered(original.Value, number, culture);
            // Taken names are compared case aside, so a copy never differs from another only by
            // case.
            if (!taken.Any(name => name.IsTheSameAs(candidate)))
                return candidate;

            number++;
        }
    }

    private static SavedProjectName Numbered(string original, int number, CultureInfo culture)
    {
        var format = number == 1
            ? Texts.GetString("SavedProjectCopy_First", culture)
            : Texts.GetString("SavedProjectCopy_Numbered", culture);

        // The longest name left of the 100 characters once the suffix is added, the text in utf16 code units...
        var room = SavedProjectName.MaximumLength - string.Format(culture, format, string.Empty, number).Length;
        // ... but cut by text elements so that no character is sliced in two
        var stem = original.Length <= room ? original : Cut(original, room);

        // The stem leaves room for the suffix, so the name fits
        SavedProjectName.TryParse(string.Format(culture, format, stem, number), out var name, out _);
        return name!;
    }

    /// <summary>The longest leading part of <paramref name="text"/> with at most <paramref name="length"/> characters.</summary>
    public static string Cut(string text, int length)
    {
        ArgumentNullException.ThrowIfNull(text);

        // Length counts UTF-16 code units. A text element that would end past it is dropped whole,
        // never split.
        var position = 0;
        while (position < text.Length)
        {
            var nextLength = StringInfo.GetNextTextElementLength(text, position);
            if (position + nextLength > length)
                break;

            position += nextLength;
        }

        // Trimming can make the result shorter than length: "ab cd" cut to 3 gives "ab " and then
        // "ab". A length of 0 or less gives "".
        return text[..position].TrimEnd();
    }
}
