namespace Jalronor.Sdk.Desktop.Sessions
{
    using System.Text.Json;
    using System.Text.Json.Serialization;

    [JsonSourceGenerationOptions(JsonSerializerDefaults.Web, WriteIndented = true)]
    [JsonSerializable(typeof(EditorSessionsRecord))]
    internal sealed partial class EditorSessionsJsonContext : JsonSerializerContext
    {
    }
}
