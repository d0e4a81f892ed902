using System.Text.Json;
using System.Text.Json.Serialization;

namespace Jalronor.Sdk.Desktop.Reopening;

[JsonSerializable(typeof(DesktopReopening))]
[JsonSourceGenerationOptions(JsonSerializerDefaults.Web)]
internal sealed partial class ReopeningJsonContext : JsonSerializerContext;
