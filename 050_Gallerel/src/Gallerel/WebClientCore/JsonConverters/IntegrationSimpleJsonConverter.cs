/*
 * Writes an Integration as a flat JSON object of seven fields, from IntegrationId to Created, in a
 * fixed order with no nested objects.
 */
#nullable enable

using Gallerel.Libraries.Model.Config;

using Newtonsoft.Json;
using System;

namespace Gallerel.WebClientCore.JsonConverters;

public class IntegrationSimpleJsonConverter : JsonConverter
{
  public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
  {
    // logAgent holds the Integration being written. The caller must pass a non-null value, since
    // the cast is unchecked.
    Integration logAgent = (Integration)value!;

    writer.WriteStartObject();

    // Each WritePropertyName needs exactly one value after it; if a value write were missing, the
    // JsonWriter would throw at the next property name.
    writer.WritePropertyName("IntegrationId");
    writer.WriteValue(logAgent.IntegrationId);

    writer.WritePropertyName("Name");
    writer.WriteValue(logAgent.Name);

    writer.WritePropertyName("Description");
    writer.WriteValue(logAgent.Description);

    writer.WritePropertyName("ArtifactRenaming");
    writer.WriteValue(logAgent.ArtifactRenaming);

    writer.WritePropertyName("IsDeleted");
    writer.WriteValue(logAgent.IsDeleted);

    writer.WritePropertyName("Changed");
    writer.WriteValue(logAgent.Changed);

    writer.WritePropertyName("Created");
    writer.WriteValue(logAgent.Created);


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
