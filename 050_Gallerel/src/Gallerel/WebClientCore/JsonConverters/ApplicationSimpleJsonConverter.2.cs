/*
 * Serializes an Application to JSON by hand. It writes the id, name, description and web site,
 * then the MonitorAgent as an inline object or as null. With nullable checks off, both the
 * Application and its agent may be null, and each null case writes a JSON null instead of an
 * object.
 */
#nullable disable

using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;

using Newtonsoft.Json;
using System;

namespace Gallerel.WebClientCore.JsonConverters;

internal class ApplicationSimpleJsonConverter : JsonConverter
{
  public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
  {
    // A null value passes this cast unchanged and reaches the else branch, which writes a single
    // JSON null.
    Application application = (Application)value;

    if (application != null)
    {
      writer.WriteStartObject();

      writer.WritePropertyName("ApplicationId");
      writer.WriteValue(application.ApplicationId);

      writer.WritePropertyName("Name");
      writer.WriteValue(application.Name);

      writer.WritePropertyName("Description");
      writer.WriteValue(application.Description);

      writer.WritePropertyName("WebSite");
      writer.WriteValue(application.WebSite);

      writer.WritePropertyName("MonitorAgent");
      // A property name must be followed by a value, so a missing agent still writes null, giving
      // "MonitorAgent":null in the output.
      if (application.MonitorAgent != null)
      {
        // These are the same nine properties, in the same order, that
        // MonitorAgentSimpleJsonConverter writes; a change to one should be mirrored in the other.
        writer.WriteStartObject();

        writer.WritePropertyName("MonitorAgentId");
        writer.WriteValue(application.MonitorAgent.MonitorAgentId);

        writer.WritePropertyName("Name");
        writer.WriteValue(application.MonitorAgent.Name);

        writer.WritePropertyName("Description");
        writer.WriteValue(application.MonitorAgent.Description);

        writer.WritePropertyName("WebSite");
        writer.WriteValue(application.MonitorAgent.WebSite);

        writer.WritePropertyName("Server");
        writer.WriteValue(application.MonitorAgent.Server);

        writer.WritePropertyName("Environment");
        writer.WriteValue(application.MonitorAgent.Environment);

        writer.WritePropertyName("Version");
        writer.WriteValue(application.MonitorAgent.Version);

        writer.WritePropertyName("AgentType");
        writer.WriteValue(application.MonitorAgent.AgentType);

        writer.WritePropertyName("IsSupportingMetrics");
        writer.WriteValue(application.MonitorAgent.IsSupportingMetrics);

        writer.WriteEndObject();
      }
      else
        writer.WriteNull();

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
