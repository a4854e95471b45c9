/*
 * Lets a LogApi value appear in JSON either as a bare string or as a full object.
 */
using Newtonsoft.Json;

using Gallerel.Agent.PickupService.Core.Models;

namespace Gallerel.Agent.PickupService.Core.JsonConverter;

public class LogApiConverter : JsonConverter<LogApi>
{
    public override LogApi? ReadJson(
        JsonReader reader,
        Type objectType,
        LogApi? existingValue,
        bool hasExistingValue,
        JsonSerializer serializer)
    {
        // A string token becomes a LogApi with only LogApiBaseUrl set, so its other properties
        // keep their defaults.
        if (reader.TokenType == JsonToken.String)
        {
            var url = (string)reader.Value!;
            return new LogApi { LogApiBaseUrl = url };
        }

        return serializer.Deserialize<LogApi>(reader);
    }

    public override void WriteJson(
        JsonWriter writer,
        LogApi? value,
        JsonSerializer serializer) =>
        serializer.Serialize(writer, value);
}
