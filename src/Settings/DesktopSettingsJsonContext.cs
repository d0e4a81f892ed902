using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Jalronor.Sdk.Desktop.Settings;

/// <value>
/// The <see cref="JsonSerializerContext"/> the settings document goes through.
/// </value>
/// <remarks>
/// The document is kept as a <see cref="JsonObject"/>, so whatever else it
/// holds is kept as well.
/// </remarks>
[JsonSourceGenerationOptions(JsonSerializerDefaults.Web, WriteIndented = true)]
[JsonSerializable(typeof(JsonObject))]
internal sealed partial class DesktopSettingsJsonContext : JsonSerializerContext;
