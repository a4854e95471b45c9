using System.Text.Json;
using System.Text.Json.Serialization;

using Gallerel.Agent.NonEvents.Services;

namespace Gallerel.Agent.NonEvents.Models.Settings;

/// <summary>
/// Custom converter for nullable DateTimeOffset, treats "" as null.
/// </summary>
public sealed class EmptyStringToNullDateTimeOffsetConverter : JsonConverter<DateTimeOffset?>
{
  /// <summary>
  /// Reads the value from the JSON reader and converts it into a nullable DateTimeOffset instance, treating empty or whitespace strings as null.
  /// </summary>
  /// <param name="reader">The JSON reader positioned at the value to read.</param>
  /// <param name="typeToConvert">The type of the value to convert.</param>
  /// <param name="options">The serializer options to use.</param>
  /// <returns>
  /// A nullable DateTimeOffset instance parsed from the JSON token:
  /// <list type="bullet">
  ///   <item>
  ///     Returns null for JSON null tokens or empty/whitespace strings.
  ///   </item>
  ///   <item>
  ///     Returns a DateTimeOffset with a zero offset parsed from string tokens.
  ///   </item>
  /// </list>
  /// </returns>
  public override DateTimeOffset? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
  {
    if (reader.TokenType == JsonTokenType.Null)
    {
      return null;
    }

    if (reader.TokenType == JsonTokenType.String)
    {
      var str = reader.GetString();
      // Empty or blank strings from form posts become null instead of failing, so a cleared date
      // field removes the date.
      if (string.IsNullOrWhiteSpace(str))
        return null;

      // The parsed clock time is kept as it is and tagged with a zero offset, not converted to
      // UTC.
      if (NonEventsHelper.TryParseDate(str, out var dt))
      {
        // Convert DateTime → DateTimeOffset, defaulting to UTC (Offset = TimeSpan.Zero)
        return new DateTimeOffset(dt, TimeSpan.Zero);
      }

      throw new JsonException($"Unable to convert \"{str}\" to DateTimeOffset.");
    }

    // Numbers, booleans and other non-string tokens are rejected.
    throw new JsonException($"Unexpected token type {reader.TokenType} when reading DateTimeOffset.");
  }

  /// <summary>
  /// Writes a nullable DateTimeOffset value as its string representation or null if no value is present.
  /// </summary>
  /// <param name="writer">The UTF-8 JSON writer to output the value to.</param>
  /// <param name="value">The nullable DateTimeOffset value to write.</param>
  /// <param name="options">The serializer options to use during writing.</param>
  public override void Write(Utf8JsonWriter writer, DateTimeOffset? value, JsonSerializerOptions options)
  {
    if (value.HasValue)
    {
      writer.WriteStringValue(value.Value);
    }
    else
    {
      // A missing value is written as JSON null, never as "", and Read maps both back to null.
      writer.WriteNullValue();
    }
  }
}
