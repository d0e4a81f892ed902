using System.Text.Json;
using System.Text.Json.Serialization;

namespace Jalronor.Sdk.Desktop.Confirmations;

/// <summary>Writes the kept confirmations in their settings section.</summary>
[JsonSourceGenerationOptions(JsonSerializerDefaults.Web)]
[JsonSerializable(typeof(KeptConfirmations))]
internal sealed partial class ConfirmationsJsonContext : JsonSerializerContext;
