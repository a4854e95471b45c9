/*
 * Writes a Category to JSON as an object with its id, name, description and web site, plus an
 * embedded MonitorAgent object or null. Nullable checks are off, so a null Category or a null
 * agent each become a JSON null rather than causing a failure.
 */
#nullable disable

using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;

using Newtonsoft.Json;
using System;

namespace Gallerel.WebClientCore.JsonConverters;

internal class CategorySimpleJsonConverter : JsonConverter
{
  public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
  {
    // A null value casts without error and leads to one JSON null rather than an empty object.
    Category category = (Category)value;

    if (category != null)
    {
      writer.WriteStartObject();

      writer.WritePropertyName("CategoryId");
      writer.WriteValue(category.CategoryId);

      writer.WritePropertyName("Name");
      writer.WriteValue(category.Name);

      writer.WritePropertyName("Description");
      writer.WriteValue(category.Description);

      writer.WritePropertyName("WebSite");
      writer.WriteValue(category.WebSite);

      writer.WritePropertyName("MonitorAgent");
      // After the "MonitorAgent" property name the writer expects a value, so the null case writes
      // null rather than skipping the property.
      if (category.MonitorAgent != null)
      {
        // Writes the agent inline, with the fields and order MonitorAgentSimpleJsonConverter uses,
        // instead of calling that converter.
        writer.WriteStartObject();

        writer.WritePropertyName("MonitorAgentId");
        writer.WriteValue(category.MonitorAgent.MonitorAgentId);

        writer.WritePropertyName("Name");
        writer.WriteValue(category.MonitorAgent.Name);

        writer.WritePropertyName("Description");
        writer.WriteValue(category.MonitorAgent.Description);

        writer.WritePropertyName("WebSite");
        writer.WriteValue(category.MonitorAgent.WebSite);

        writer.WritePropertyName("Server");
        writer.WriteValue(category.MonitorAgent.Server);

        writer.WritePropertyName("Environment");
        writer.WriteValue(category.MonitorAgent.Environment);

        writer.WritePropertyName("Version");
        writer.WriteValue(category.MonitorAgent.Version);

        writer.WritePropertyName("AgentType");
        writer.WriteValue(category.MonitorAgent.AgentType);

        writer.WritePropertyName("IsSupportingMetrics");
        writer.WriteValue(category.MonitorAgent.IsSupportingMetrics);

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
