/*
 * Writes a MonitorAgent as a JSON object with nine fields, or as a single JSON null when the value
 * is null. With nullable checks off, the null case is handled here rather than by the caller.
 */
#nullable disable

using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;

using Newtonsoft.Json;
using System;

namespace Gallerel.WebClientCore.JsonConverters;

internal class MonitorAgentSimpleJsonConverter : JsonConverter
{
  public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
  {
    // A null value passes this cast and reaches the else branch.
    MonitorAgent monitorAgent = (MonitorAgent)value;

    if (monitorAgent != null)
    {
      writer.WriteStartObject();

      // ApplicationSimpleJsonConverter and CategorySimpleJsonConverter write these same fields, in
      // this order, inline for their MonitorAgent property. The three outputs stay alike only if
      // all three are changed together.
      writer.WritePropertyName("MonitorAgentId");
      writer.WriteValue(monitorAgent.MonitorAgentId);

      writer.WritePropertyName("Name");
      writer.WriteValue(monitorAgent.Name);

      writer.WritePropertyName("Description");
      writer.WriteValue(monitorAgent.Description);

      writer.WritePropertyName("WebSite");
      writer.WriteValue(monitorAgent.WebSite);

      writer.WritePropertyName("Server");
      writer.WriteValue(monitorAgent.Server);

      writer.WritePropertyName("Environment");
      writer.WriteValue(monitorAgent.Environment);

      writer.WritePropertyName("Version");
      writer.WriteValue(monitorAgent.Version);

      writer.WritePropertyName("AgentType");
      writer.WriteValue(monitorAgent.AgentType);

      writer.WritePropertyName("IsSupportingMetrics");
      writer.WriteValue(monitorAgent.IsSupportingMetrics);

      writer.WriteEndObject();

    }
    else
      writer.WriteNull();
  }

  public override object ReadJson(JsonReader reader, Type objectType,
   object existingValue, JsonSerializer serializer)
  {
    throw new NotImplementedException();
  }

  public override bool CanConvert(Type objectType)
  {
    return true;
  }
}
