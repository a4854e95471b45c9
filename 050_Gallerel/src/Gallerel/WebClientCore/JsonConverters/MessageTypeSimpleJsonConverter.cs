/*
 * Writes a MessageType as a flat JSON object of nine fields, including the EventFirstSeen and
 * EventLastSeen pair, in a fixed order with no nested objects.
 */
#nullable enable

using Gallerel.Libraries.Model.Config;

using Newtonsoft.Json;
using System;

namespace Gallerel.WebClientCore.JsonConverters;

public class MessageTypeSimpleJsonConverter : JsonConverter
{
  public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
  {
    // The cast is unchecked, so callers must pass a non-null MessageType; a null would throw once
    // the object start has already been written.
    MessageType messageType = (MessageType)value!;

    writer.WriteStartObject();

    // Each WritePropertyName must be followed by exactly one value write, or the JsonWriter throws
    // when the next property name is written.
    writer.WritePropertyName("MessageTypeId");
    writer.WriteValue(messageType.MessageTypeId);

    writer.WritePropertyName("Name");
    writer.WriteValue(messageType.Name);

    writer.WritePropertyName("Description");
    writer.WriteValue(messageType.Description);

    writer.WritePropertyName("ArtifactRenaming");
    writer.WriteValue(messageType.ArtifactRenaming);

    writer.WritePropertyName("EventFirstSeen");
    writer.WriteValue(messageType.EventFirstSeen);

    writer.WritePropertyName("EventLastSeen");
    writer.WriteValue(messageType.EventLastSeen);

    writer.WritePropertyName("IsDeleted");
    writer.WriteValue(messageType.IsDeleted);

    writer.WritePropertyName("Changed");
    writer.WriteValue(messageType.Changed);

    writer.WritePropertyName("Created");
    writer.WriteValue(messageType.Created);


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
