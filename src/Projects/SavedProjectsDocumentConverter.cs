using System.Text.Json;
using System.Text.Json.Serialization;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// Reads and writes the document of the saved projects: an object with a
/// numeric "version" is the envelope of the SDK, any other content is kept
/// aside as an earlier format. Only the envelope is ever written.
/// </summary>
internal sealed class SavedProjectsDocumentConverter : JsonConverter<SavedProjectsDocument>
{
    public override SavedProjectsDocument? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using JsonDocument document = JsonDocument.ParseValue(ref reader);
        JsonElement root = document.RootElement;

        // Only an object whose "version" is a number counts as the envelope. A string version, or
        // a root that is an array or a scalar, is kept as earlier content instead.
        if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("version", out JsonElement version) && version.ValueKind == JsonValueKind.Number)
        {
            return new SavedProjectsDocument { Envelope = JsonSerializer.Deserialize(root, SavedProjectsJsonContext.Default.SavedProjectsEnvelope) };
        }

        // Clone detaches the element from the document, which is disposed on return. A JSON null
        // root yields a null document.
        return root.ValueKind == JsonValueKind.Null ? null : new SavedProjectsDocument { Earlier = root.Clone() };
    }

    public override void Write(Utf8JsonWriter writer, SavedProjectsDocument value, JsonSerializerOptions options)
    {
        ArgumentNullException.ThrowIfNull(writer);
        ArgumentNullException.ThrowIfNull(value);

        if (value.Envelope is null) throw new InvalidOperationException("Only the envelope of the SDK is written to the file of the saved projects.");

        JsonSerializer.Serialize(writer, value.Envelope, SavedProjectsJsonContext.Default.SavedProjectsEnvelope);
    }
}
