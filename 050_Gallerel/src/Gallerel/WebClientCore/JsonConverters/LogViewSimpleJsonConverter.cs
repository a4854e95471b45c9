/*
 * Writes a LogView as a JSON object with its id, name, description and timestamps. Its Tags follow
 * as an array whose elements come from TagSimpleJsonConverter, or as null when Tags is null.
 */
#nullable enable

using Gallerel.Libraries.Model.Config;

using Newtonsoft.Json;
using System;

namespace Gallerel.WebClientCore.JsonConverters;

public class LogViewSimpleJsonConverter : JsonConverter
{
  public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
  {
    LogView logView = (LogView)value!;

    writer.WriteStartObject();

    writer.WritePropertyName("LogViewId");
    writer.WriteValue(logView.LogViewId);

    writer.WritePropertyName("Name");
    writer.WriteValue(logView.Name);

    writer.WritePropertyName("Description");
    writer.WriteValue(logView.Description);

    writer.WritePropertyName("Changed");
    writer.WriteValue(logView.Changed);

    writer.WritePropertyName("Created");
    writer.WriteValue(logView.Created);

    writer.WritePropertyName("Tags");
    // A null Tags collection writes null, while an empty one writes [] because the loop adds
    // nothing between the array markers.
    if (logView.Tags != null)
    {
      // One converter instance is reused for every tag, and each call writes one array element.
      TagSimpleJsonConverter tagConverter = new();

      writer.WriteStartArray();

      foreach (Tag tag in logView.Tags)
      {
        tagConverter.WriteJson(writer, tag, serializer);
      }

      writer.WriteEndArray();
    }
    else
      writer.WriteNull();

    writer.WriteEndObject();
  }

  public override object? ReadJson(JsonReader reader, Type objectType,
   object? existingValue, JsonSerializer serializer)
  {
    throw new NotImplementedException();
  }

  public override bool CanConvert(Type objectType)
  {
    return true;
  }
}
