/*
 * Serializes an Application as a flat JSON object with its id, name, description and web site. A
 * nested MonitorAgent object is limited to its id, name, description, web site, server,
 * environment, version, agent type and metrics flag, so no further references are followed.
 * Reading is unsupported, and CanConvert accepts every type. The converter therefore works only
 * where the value is an Application; any other non-null value fails the cast.
 */
using Gallerel.Libraries.Model.Config;
using Newtonsoft.Json;

namespace Gallerel.WebClientCore.JsonConverters
{
	/// <summary>
	/// SEQ log format does not handles <see cref="Libraries.Model.Config.Application"/> <see cref="Newtonsoft.Json.JsonConverter"/>.
	/// <see cref="Newtonsoft.Json.JsonSerializerSettings.ReferenceLoopHandling"/> does not work as it truncates the object. 
	/// Writes a reduced version..
	/// </summary>
	internal class ApplicationSimpleJsonConverter : Newtonsoft.Json.JsonConverter
	{
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var typedValue = (Application)value;

			// A null value is written as JSON null rather than an empty object.
			if (typedValue is not null)
			{
				writer.WriteStartObject();
				writer.WritePropertyName("ApplicationId");
				writer.WriteValue(typedValue.ApplicationId);
				writer.WritePropertyName("Name");
				writer.WriteValue(typedValue.Name);
				writer.WritePropertyName("Description");
				writer.WriteValue(typedValue.Description);
				writer.WritePropertyName("WebSite");
				writer.WriteValue(typedValue.WebSite);

				writer.WritePropertyName("MonitorAgent");

				// A missing MonitorAgent is written as "MonitorAgent": null, so the property
				// always appears in the output.
				if (typedValue.MonitorAgent is not null)
				{
					writer.WriteStartObject();
					writer.WritePropertyName("MonitorAgentId");
					writer.WriteValue(typedValue.MonitorAgent.MonitorAgentId);
					writer.WritePropertyName("Name");
					writer.WriteValue(typedValue.MonitorAgent.Name);
					writer.WritePropertyName("Description");
					writer.WriteValue(typedValue.MonitorAgent.Description);
					writer.WritePropertyName("WebSite");
					writer.WriteValue(typedValue.MonitorAgent.WebSite);
					writer.WritePropertyName("Server");
					writer.WriteValue(typedValue.MonitorAgent.Server);
					writer.WritePropertyName("Environment");
					writer.WriteValue(typedValue.MonitorAgent.Environment);
					writer.WritePropertyName("Version");
					writer.WriteValue(typedValue.MonitorAgent.Version);
					writer.WritePropertyName("AgentType");
					writer.WriteValue(typedValue.MonitorAgent.AgentType);
					writer.WritePropertyName("IsSupportingMetrics");
					writer.WriteValue(typedValue.MonitorAgent.IsSupportingMetrics);
					writer.WriteEndObject();
				}
				else
				{
					writer.WriteNull();
				}

				writer.WriteEndObject();
				return;
			}

			writer.WriteNull();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// Only writing is implemented; deserializing through this converter throws
			// NotSupportedException.
			throw new NotSupportedException();
		}

		public override bool CanConvert(Type objectType)
		{
			// Returns true for any type, so selecting which values use this converter is left to
			// wherever it is attached.
			return true;
		}
	}
}
