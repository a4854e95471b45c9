/*
 * Writes a LogAgent as a flat JSON object with nine fields, among them LogAgentValueId and
 * WebSite. EndPointSimpleJsonConverter calls it for an endpoint's LogAgent only after checking
 * that it is not null.
 */
#nullable enable

using Gallerel.Libraries.Model.Config;

using Newtonsoft.Json;
using System;

namespace Gallerel.WebClientCore.JsonConverters;

public class LogAgentSimpleJsonConverter : JsonConverter
{
  public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
  {
    // No null check: a null value casts without error, the object start is written, and reading
    // LogAgentId then throws.
    LogAgent logAgent = (LogAgent)value!;

    writer.WriteStartObject();

    // The writer streams each property as it is called, so the order of these calls sets the JSON
    // field order.
    writer.WritePropertyName("LogAgentId");
    writer.WriteValue(logAgent.LogAgentId);

    writer.WritePropertyName("Name");
    writer.WriteValue(logAgent.Name);

    writer.WritePropertyName("Description");
    writer.WriteValue(logAgent.Description);

    writer.WritePropertyName("LogAgentValueId");
    writer.WriteValue(logAgent.LogAgentValueId);

    writer.WritePropertyName("WebSite");
    writer.WriteValue(logAgent.WebSite);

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
