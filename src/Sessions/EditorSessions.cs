namespace Jalronor.Sdk.Desktop.Sessions;

/// <summary>The editor sessions kept, one per scope, and the fresh session of a scope that has none; immutable.</summary>
/// <typeparam name="TSession">The session of one scope.</typeparam>
public sealed class EditorSessions<TSession>
    where TSession : class
{
    private readonly Dictionary<string, TSession> _scopes;

    private EditorSessions(TSession fresh, Dictionary<string, TSession> scopes)
    {
        Fresh = fresh;
        _scopes = scopes;
    }

    /// <summary>The session of a scope that has none kept.</summary>
    public TSession Fresh { get; }

    /// <summary>The sessions kept, by scope.</summary>
    public IReadOnlyDictionary<string, TSession> Scopes => _scopes;

    /// <summary>The sessions kept, with the fresh one for a scope that has none.</summary>
    /// <exception cref="ArgumentNullException"><paramref name="fresh"/> or one of the sessions is null.</exception>
    public static EditorSessions<TSession> Of(TSession fresh, IReadOnlyDictionary<string, TSession>? scopes)
    {
        ArgumentNullException.ThrowIfNull(fresh);
        var copy = new Dictionary<string, TSession>(StringComparer.Ordinal);
        foreach (var (scope, session) in scopes ?? new Dictionary<string, TSession>())
        {
            copy[scope] = session ?? throw new ArgumentNullException(nameof(scopes), "A scope has no session.");
        }

        return new(fresh, copy);
    }

    /// <summary>The session of <paramref name="scope"/>, or <see cref="Fresh"/> when it has none.</summary>
    public TSession For(string scope)
    {
        ArgumentNullException.ThrowIfNull(scope);
        return _scopes.GetValueOrDefault(scope, Fresh);
    }

    /// <summary>A copy with <paramref name="session"/> kept for <paramref name="scope"/>.</summary>
    public EditorSessions<TSession> Saved(string scope, TSession session)
    {
        ArgumentNullException.ThrowIfNull(scope);
        ArgumentNullException.ThrowIfNull(session);
        return new(Fresh, new(_scopes, StringComparer.Ordinal) { [scope] = session });
    }

    /// <summary>A copy without <paramref name="scope"/>; this same instance when it has none.</summary>
    public EditorSessions<TSession> Without(string scope)
    {
        ArgumentNullException.ThrowIfNull(scope);
        if (!_scopes.ContainsKey(scope))
        {
            return this;
        }

        var scopes = new Dictionary<string, TSession>(_scopes, StringComparer.Ordinal);
        scopes.Remove(scope);
        return new(Fresh, scopes);
    }
}
