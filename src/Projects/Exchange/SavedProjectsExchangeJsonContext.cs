namespace Jalronor.Sdk.Desktop.Projects.Exchange
{
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;

    [global::System.Text.Json.Serialization.JsonSourceGenerationOptions(
        JsonSerializerDefaults.Web,
        WriteIndented = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Jalronor.Sdk.Desktop.Projects.Exchange.ExchangeEnvelope))]
    internal sealed partial class SavedProjectsExchangeJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
