namespace Jalronor.Sdk.Domain.Identifiers;

/// <summary>Makes, reads and writes identifiers; the canonical text is the value's lower-case hyphenated form.</summary>
public static class Identifier
{
    /// <summary>A new identifier.</summary>
    public static T New<T>() where T : struct, IIdentifier<T> => Of<T>(Guid.NewGuid());

    /// <summary>Reads an identifier out of its text.</summary>
    /// <exception cref="FormatException">When the text is no identifier.</exception>
    public static T Parse<T>(string s) where T : struct, IIdentifier<T> => Of<T>(Guid.Parse(s));

    /// <summary>Reads an identifier out of its text, answering whether it could.</summary>
    public static bool TryParse<T>(string? s, out T result) where T : struct, IIdentifier<T>
    {
        bool parsed = Guid.TryParse(s, out Guid value);
        result = parsed ? Of<T>(value) : default;
        return parsed;
    }

    /// <summary>The canonical text of an identifier, which never changes.</summary>
    public static string ToCanonicalString<T>(this T id) where T : struct, IIdentifier<T> => id.Value.ToString("D");

    private static T Of<T>(Guid value) where T : struct, IIdentifier<T> => (T)Activator.CreateInstance(typeof(T), value)!;
}
