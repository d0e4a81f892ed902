using System.Diagnostics.CodeAnalysis;

namespace Jalronor.Sdk.Desktop.Reopening;

/// <summary>
/// What the reopening concern keeps: the at-start choice and the remembered project.
/// Immutable, with <c>required</c> members and the <c>with</c>-only way of changing it.
/// </summary>
public sealed record DesktopReopening
{
    /// <summary>The at-start decision — whether a remembered project reopens at the next start.</summary>
    public required bool AtStart { get; init; }

    /// <summary>The remembered project path.</summary>
    public required string Project { get; init; }

    /// <summary>
    /// The default a FIRST start persists: reopen at start, and NOTHING remembered.
    /// </summary>
    public static DesktopReopening Default { get; } = new()
    {
        AtStart = true,
        Project = null!,
    };
}
