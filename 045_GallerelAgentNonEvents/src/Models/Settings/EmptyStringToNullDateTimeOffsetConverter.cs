/*
 * Reads a nullable DateTimeOffset from JSON that may hold null, an empty string or a date string.
 * It parses the text with TryParseDate from NonEventsHelper and fixes the result at offset zero.
 * Any other token, or text that cannot be parsed, throws JsonException, which fails
 * deserialization of the containing object.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

using static Gallerel.Agent.NonEvents.Services.NonEventsHelper;

namespace Gallerel.Agent.NonEvents.Models.Settings;

public sealed class EmptyStringToNullDateTimeOffsetConverter : JsonConverter<DateTimeOffset?>
{
    public override DateTimeOffset? Read(
      ref Utf8JsonReader reader,
      Type typeToConvert,
      JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
        {
            return null;
        }

        if (reader.TokenType == JsonTokenType.String)
        {
            var value = reader.GetString();

            // Blank strings mean no date, so "" and "  " read as null instead of failing.
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            if (TryParseDate(value!, out DateTime parsedDate))
            {
                // Treat the parsed date as UTC
                return new DateTimeOffset(parsedDate, TimeSpan.Zero);
            }

            throw new JsonException($"Unable to convert \"{value}\" to DateTimeOffset.");
        }

        throw new JsonException($"Unexpected token type {reader.TokenType} when reading DateTimeOffset.");
    }

    public override void Write(
      Utf8JsonWriter writer,
      DateTimeOffset? value,
      JsonSerializerOptions options)
    {
        if (value.HasValue)
        {
            // Writes the standard ISO 8601 form; a missing value is written as JSON null rather
            // than as an empty string.
            writer.WriteStringValue(value.Value);
        }
        else
        {
            writer.WriteNullValue();
        }
    }
}
