namespace Jalronor.Sdk.Desktop.Files;

/// <summary>A kind of file a surface offers as one option, by its <see cref="Name">name</see> and the
/// <see cref="Extensions"/> naming it.</summary>
/// <remarks><para><see cref="Any"/> offers all files whatever.</para>
/// <para>An extension carries the dot as part of the token (<c>.pem</c>) and is matched
/// case-insensitively.</para></remarks>
public sealed record FileKind
{
    /// <summary>All files whatever, its <see cref="IsAny"/>.</summary>
    public static FileKind Any { get; } = new();

    private readonly string name;

    private readonly IReadOnlyList<string> extensions;

    /// <summary>A kind of file a surface offers as one option.</summary>
    /// <param name="name">The kind's name, which the system may show the user as the name of the group its
    /// extensions form.</param>
    /// <param name="extensions">The extensions the kind covers, each with its dot as part of the token
    /// (<c>.pem</c>).</param>
    /// <exception cref="ArgumentException"><paramref name="name"/> is empty or white-space, or
    /// <paramref name="extensions"/> is empty or holds an extension not starting with a dot followed by its
    /// name.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="name"/> is <see langword="null"/>, as is
    /// <paramref name="extensions"/> or one of its elements.</exception>
    public FileKind(string name, params IReadOnlyList<string> extensions)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        ArgumentNullException.ThrowIfNull(extensions);

        // An empty list is refused because IsAny rests on an empty list. That keeps Any the only
        // kind that offers all files.
        if (extensions.Count is 0)
        {
            throw new ArgumentException("A kind of file covers at least one extension; any file is FileKind.Any.", nameof(extensions));
        }

        foreach (var extension in extensions)
        {
            ArgumentNullException.ThrowIfNull(extension, nameof(extensions));

            // ".pem" passes, while "pem", "." and ". pem" throw. The case is kept as given.
            if (extension.Length is < 2 || extension[0] is not '.' || extension.Any(char.IsWhiteSpace))
            {
                throw new ArgumentException($"The extension '{extension}' does not start with a dot followed by its name, as '.pem' does.", nameof(extensions));
            }
        }

        this.name = name;
        // The list is copied, so later changes to the caller's list, or to a params array, never
        // reach the kind.
        this.extensions = [.. extensions];
    }

    /// <summary>The kind of all files whatever, its <see cref="Name"/> <c>"*"</c> and its
    /// <see cref="Extensions"/> empty.</summary>
    private FileKind()
    {
        // A kind built publicly may also be named "*", but it carries extensions, so it never
        // equals Any.
        this.name = "*";
        this.extensions = [];
    }

    /// <summary>The kind's name, which the system may show the user as the name of the group its extensions
    /// form; <c>"*"</c> for <see cref="Any"/>.</summary>
    public string Name => this.name;

    /// <summary>The extensions the kind covers, each with its dot as part of the token — empty for
    /// <see cref="Any"/> only.</summary>
    public IReadOnlyList<string> Extensions => this.extensions;

    /// <summary>Whether the kind offers all files whatever, its <see cref="Extensions"/> empty.</summary>
    public bool IsAny => this.Extensions.Count == 0;

    /// <summary>Whether the kind covers <paramref name="path"/>'s extension, as
    /// <see cref="System.IO.Path.GetExtension(string)"/> gives it, counting case-insensitively; any file is
    /// covered by <see cref="Any"/>.</summary>
    /// <param name="path">The path to test.</param>
    /// <exception cref="ArgumentNullException"><paramref name="path"/> is <see langword="null"/>.</exception>
    public bool Covers(string path)
    {
        ArgumentNullException.ThrowIfNull(path);

        // GetExtension keeps the dot and only the last one: "a.tar.gz" gives ".gz", so ".tar.gz"
        // never matches. A path without an extension gives "", which no token equals.
        return this.IsAny || this.Extensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase);
    }

    /// <inheritdoc/>
    public bool Equals(FileKind? other) =>
        other is not null
        && string.Equals(this.Name, other.Name, StringComparison.Ordinal)
        && this.Extensions.SequenceEqual(other.Extensions, StringComparer.Ordinal);

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        // Records compare lists by reference, so Equals compares the extensions element by
        // element, ordinally and in order. ".PEM" and ".pem" make unequal kinds though both cover
        // the same files. The hash must add the same fields with the same comparer.
        var hash = new HashCode();

        hash.Add(this.Name, StringComparer.Ordinal);

        foreach (var extension in this.Extensions)
        {
            hash.Add(extension, StringComparer.Ordinal);
        }

        return hash.ToHashCode();
    }
}
