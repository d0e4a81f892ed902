namespace Jalronor.Sdk.Desktop.Projects
{
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptions(global::System.Text.Json.JsonSerializerDefaults.Web, WriteIndented = true, DefaultIgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Jalronor.Sdk.Desktop.Projects.SavedProjectsDocument))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Jalronor.Sdk.Desktop.Projects.SavedProjectsEnvelope))]
    internal sealed partial class SavedProjectsJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
