using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace Jalronor.Sdk.Desktop.Sessions;

/// <remarks>
/// Kept separate from <see cref="EditorSessions{T}"/>: the scope keys are open-ended, and each
/// stored value is carried as raw JSON.
/// </remarks>
internal sealed record EditorSessionsRecord
{
    /// <summary>
    /// Each scope key and the value stored under it. We keep what we're given; we never look inside.
    /// </summary>
    public required Dictionary<string, JsonElement> Scopes { get; init; }

    /// <summary>
    /// A single shared instance, starting with no scope keys, serves every caller that needs a
    /// record with nothing kept.
    /// </summary>
    public static EditorSessionsRecord Empty { get; } = new()
    {
        Scopes = []
    };
}
