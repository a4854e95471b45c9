/*
 * System.Text.Json converter for a nullable DateTimeOffset. It reads JSON null and empty or
 * whitespace strings as null, so a blank date field does not fail deserialization.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.MessageQueue.Settings;

public class EmptyStringToNullDateTimeOffsetConverter : JsonConverter<DateTimeOffset?>
{
    public override DateTimeOffset? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
        {
            return null;
        }

        if (reader.TokenType == JsonTokenType.String)
        {
            var stringValue = reader.GetString();

            // For example, "" and "   " both yield null instead of a parse error.
            if (string.IsNullOrWhiteSpace(stringValue))
            {
                return null;
            }

            // Parsing uses the current culture, and any non-blank string that fails to parse
            // throws.
            if (DateTimeOffset.TryParse(stringValue, out var dateTimeOffset))
            {
                return dateTimeOffset;
            }

            throw new JsonException($"Unable to convert \"{stringValue}\" to DateTimeOffset.");
        }

        // Numbers, booleans and any other token types are rejected.
        throw new JsonException($"Unexpected token type: {reader.TokenType}");
    }

    public override void Write(Utf8JsonWriter writer, DateTimeOffset? value, JsonSerializerOptions options)
    {
        if (value.HasValue)
        {
            // The writer emits an ISO 8601 string, which Read can parse back.
            writer.WriteStringValue(value.Value);
        }
        else
        {
            writer.WriteNullValue();
        }
    }
}
