using Newtonsoft.Json;

namespace Gallerel.Agent.PickupService.JsonConverter;

/// <summary>
/// Converter for LogApi to handle both string and object deserialization.
/// </summary>
public class LogApiConverter : JsonConverter<Models.LogApi>
{
    /// <inheritdoc/>
    public override Models.LogApi ReadJson(
        JsonReader reader,
        Type objectType,
        Models.LogApi? existingValue,
        bool hasExistingValue,
        JsonSerializer serializer)
    {
        // Only a JSON string token takes this path; any other token, object or otherwise, falls
        // through to the serializer, so the existingValue instance is ignored in both cases.
        if (reader.TokenType == JsonToken.String)
        {
            // If the token is a string, treat it as the base URL and assign it to LogApiBaseUrl
            var stringValue = reader.Value as string;

            // A null string value becomes an empty LogApiBaseUrl, so callers never see null here.
            return new Models.LogApi()
            {
                LogApiBaseUrl = stringValue ?? string.Empty
            };
        }

        // If the token is an object, deserialize it normally
        return serializer.Deserialize<Models.LogApi>(reader);
    }

    /// <inheritdoc/>
    public override void WriteJson(JsonWriter writer, Models.LogApi? value, JsonSerializer serializer) => serializer.Serialize(writer, value);
}
