using System.Text.Json;
using System.Text.Json.Serialization;

namespace Jalronor.Sdk.Desktop.Welcome
{
    [JsonSourceGenerationOptions(JsonSerializerDefaults.Web)]
    [JsonSerializable(typeof(LastWelcome))]
    internal sealed partial class LastWelcomeJsonContext : JsonSerializerContext
    {
    }
}
