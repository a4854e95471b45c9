/*
 * Writes a Category as a reduced JSON object with CategoryId, Name, Description and WebSite. Its
 * MonitorAgent is written as a one-level object of the agent's identity, location, version, type
 * and metrics flag, or null. Nothing deeper is written, so the output stays small. ReadJson always
 * throws, and CanConvert returns true for all types. A non-null value of another type fails the
 * cast to Category.
 */
using Gallerel.Libraries.Model.Config;
using Newtonsoft.Json;

namespace Gallerel.WebClientCore.JsonConverters
{
	/// <summary>
	/// SEQ log format does not handles <see cref="Libraries.Model.Config.Category"/> <see cref="Newtonsoft.Json.JsonConverter"/>.
	/// <see cref="Newtonsoft.Json.JsonSerializerSettings.ReferenceLoopHandling"/> does not work as it truncates the object. 
	/// Writes a reduced version..
	/// </summary>
	internal class CategorySimpleJsonConverter : Newtonsoft.Json.JsonConverter
	{
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var typedValue = (Category)value;

			// A null category produces JSON null; the object and property names are written only
			// for a real value.
			if (typedValue is not null)
			{
				writer.WriteStartObject();
				writer.WritePropertyName("CategoryId");
				writer.WriteValue(typedValue.CategoryId);
				writer.WritePropertyName("Name");
				writer.WriteValue(typedValue.Name);
				writer.WritePropertyName("Description");
				writer.WriteValue(typedValue.Description);
				writer.WritePropertyName("WebSite");
				writer.WriteValue(typedValue.WebSite);

				writer.WritePropertyName("MonitorAgent");

				// The property name is already written, so exactly one value must follow: either
				// the agent object or null.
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
			// Deserialization is not supported and always throws NotSupportedException.
			throw new NotSupportedException();
		}

		public override bool CanConvert(Type objectType)
		{
			return true;
		}
	}
}
