/*
 * Writes an EndPoint to JSON: eleven scalar fields first, then EndPointType and LogAgent as nested
 * objects. These come from EndPointTypeSimpleJsonConverter and LogAgentSimpleJsonConverter. Each
 * nested property is null-checked here and written as null when absent, because those converters
 * read their value's properties without checking it.
 */
#nullable enable

using Gallerel.Libraries.Model.Config;

using Newtonsoft.Json;
using System;

namespace Gallerel.WebClientCore.JsonConverters;

public class EndPointSimpleJsonConverter : JsonConverter
{
  public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
  {
    // Requires a non-null EndPoint; the cast is unchecked.
    EndPoint endpoint = (EndPoint)value!;

    writer.WriteStartObject();

    writer.WritePropertyName("EndPointId");
    writer.WriteValue(endpoint.EndPointId);

    writer.WritePropertyName("Name");
    writer.WriteValue(endpoint.Name);

    writer.WritePropertyName("Description");
    writer.WriteValue(endpoint.Description);

    writer.WritePropertyName("ArtifactRenaming");
    writer.WriteValue(endpoint.ArtifactRenaming);

    writer.WritePropertyName("URI");
    writer.WriteValue(endpoint.URI);

    writer.WritePropertyName("DirectionId");
    writer.WriteValue(endpoint.DirectionId);

    writer.WritePropertyName("EventFirstSeen");
    writer.WriteValue(endpoint.EventFirstSeen);

    writer.WritePropertyName("EventLastSeen");
    writer.WriteValue(endpoint.EventLastSeen);

    writer.WritePropertyName("IsDeleted");
    writer.WriteValue(endpoint.IsDeleted);

    writer.WritePropertyName("Changed");
    writer.WriteValue(endpoint.Changed);

    writer.WritePropertyName("Created");
    writer.WriteValue(endpoint.Created);

    writer.WritePropertyName("EndPointType");

    // Without this check, null would reach EndPointTypeSimpleJsonConverter, whose first property
    // read would throw after the property name was already written.
    if (endpoint.EndPointType != null)
    {
      EndPointTypeSimpleJsonConverter endPointTypeSimpleJsonConverter = new ();
      endPointTypeSimpleJsonConverter.WriteJson(writer, endpoint.EndPointType, serializer);

    }
    else
      writer.WriteNull();


    writer.WritePropertyName("LogAgent");
    // LogAgent follows the same pattern: the nested converter writes the object as this property's
    // value, or null is written here.
    if (endpoint.LogAgent != null)
    {
      LogAgentSimpleJsonConverter logAgentSimpleJsonConverter = new ();
      logAgentSimpleJsonConverter.WriteJson(writer, endpoint.LogAgent, serializer);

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
