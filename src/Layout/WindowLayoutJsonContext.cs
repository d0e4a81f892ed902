using System.Text.Json;
using System.Text.Json.Serialization;

namespace Jalronor.Sdk.Desktop.Layout;

[JsonSourceGenerationOptions(
    JsonSerializerDefaults.Web,
    WriteIndented = true,
    UseStringEnumConverter = true)]
[JsonSerializable(typeof(WindowLayoutRecord))]
[JsonSerializable(typeof(WindowArrangementRecord))]
internal sealed partial class WindowLayoutJsonContext : JsonSerializerContext;
