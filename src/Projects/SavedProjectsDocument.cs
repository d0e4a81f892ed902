using System.Text.Json;
using System.Text.Json.Serialization;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// The document of the saved projects: the only shape that the SDK reads from
/// and writes to its file. The read recognizes the bare envelope of this SDK
/// and returns it unchanged; anything else it keeps as it is and ignores it.
/// </summary>
[JsonConverter(typeof(SavedProjectsDocumentConverter))]
internal sealed record SavedProjectsDocument
{
    /// <summary>
    /// The saved projects with the format of this SDK.
    /// </summary>
    public SavedProjectsEnvelope? Envelope { get; init; }

    /// <summary>
    /// The content of the file when it is not the envelope of this SDK: a file
    /// of an earlier format, kept only for inspection and never read from
    /// again; absent when the content is the envelope of this SDK.
    /// </summary>
    public JsonElement? Earlier { get; init; }

    /// <summary>
    /// The state of a file that has no saved project yet.
    /// </summary>
    public static readonly SavedProjectsDocument Empty = new()
    {
        Envelope = new SavedProjectsEnvelope { Version = SavedProjectsEnvelope.CurrentVersion, Projects = [] },
    };
}
