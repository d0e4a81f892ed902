namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>
/// Turns a release body as served up by the host into the notes the offer shows.
/// </summary>
internal static class ReleaseNotes
{
    /// <summary>
    /// The notes in plain text, exactly as they were published, or <c>null</c> when the release carries none.
    /// </summary>
    public static string? Of(string? text) =>
        string.IsNullOrWhiteSpace(text) ? null : text;
}
