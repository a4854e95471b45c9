/*
 * Writes an EndPointType as a flat JSON object with its id, name and description.
 * EndPointSimpleJsonConverter uses it for its nested EndPointType property.
 */
#nullable enable

using Gallerel.Libraries.Model.Config;

using Newtonsoft.Json;
using System;

namespace Gallerel.WebClientCore.JsonConverters;

public class EndPointTypeSimpleJsonConverter : JsonConverter
{
  public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
  {
    // The value must not be null: the cast is unchecked, and the first property read would throw.
    EndPointType endPointType = (EndPointType)value!;

    writer.WriteStartObject();

    writer.WritePropertyName("EndPointTypeId");
    writer.WriteValue(endPointType.EndPointTypeId);

    writer.WritePropertyName("Name");
    writer.WriteValue(endPointType.Name);

    writer.WritePropertyName("Description");
    writer.WriteValue(endPointType.Description);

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
