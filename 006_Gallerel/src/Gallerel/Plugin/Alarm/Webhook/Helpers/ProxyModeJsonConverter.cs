using Gallerel.Plugin.Alarm.Webhook.Models;
using Newtonsoft.Json;

namespace Gallerel.Plugin.Alarm.Webhook.Helpers;

/// <summary>
/// Writes ProxyMode by name ("None", "System", "Custom"), the keys the settings form selects from,
/// and reads a name (any case) or a number; a missing or unknown value reads as None.
/// </summary>
public class ProxyModeJsonConverter : JsonConverter<ProxyMode>
{
    public override void WriteJson(JsonWriter writer, ProxyMode value, JsonSerializer serializer)
    {
        writer.WriteValue(value.ToString());
    }

    public override ProxyMode ReadJson(JsonReader reader, Type objectType, ProxyMode existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        return Enum.TryParse<ProxyMode>(Convert.ToString(reader.Value), true, out var mode) && Enum.IsDefined(mode) ? mode : ProxyMode.None;
    }
}
