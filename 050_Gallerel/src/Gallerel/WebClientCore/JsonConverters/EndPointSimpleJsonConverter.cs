/*
 * Writes an EndPoint as a reduced JSON object: identity, URI, direction, first and last event
 * times, deletion flag and audit timestamps. EndPointType and LogAgent are delegated to their own
 * reduced converters, so nested objects stay shallow. The value must be a non-null EndPoint: there
 * is no null check, so a null value throws when its first field is read. Reading throws
 * NotSupportedException.
 */
using Gallerel.Libraries.Model.Config;
using Newtonsoft.Json;

namespace Gallerel.WebClientCore.JsonConverters
{
	/// <summary>
	/// SEQ log format does not handles <see cref="Libraries.Model.Config.EndPoint"/> <see cref="Newtonsoft.Json.JsonConverter"/>.
	/// <see cref="Newtonsoft.Json.JsonSerializerSettings.ReferenceLoopHandling"/> does not work as it truncates the object. 
	/// Writes a reduced version..
	/// </summary>
	public class EndPointSimpleJsonConverter : Newtonsoft.Json.JsonConverter
	{
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var typedValue = (EndPoint)value;

			writer.WriteStartObject();
			writer.WritePropertyName("EndPointId");
			writer.WriteValue(typedValue.EndPointId);
			writer.WritePropertyName("Name");
			writer.WriteValue(typedValue.Name);
			writer.WritePropertyName("Description");
			writer.WriteValue(typedValue.Description);
			writer.WritePropertyName("ArtifactRenaming");
			writer.WriteValue(typedValue.ArtifactRenaming);
			writer.WritePropertyName("URI");
			writer.WriteValue(typedValue.URI);
			writer.WritePropertyName("DirectionId");
			// The int? cast writes DirectionId as a number.
			writer.WriteValue((int?)typedValue.DirectionId);
			writer.WritePropertyName("EventFirstSeen");
			writer.WriteValue(typedValue.EventFirstSeen);
			writer.WritePropertyName("EventLastSeen");
			writer.WriteValue(typedValue.EventLastSeen);
			writer.WritePropertyName("IsDeleted");
			writer.WriteValue(typedValue.IsDeleted);
			writer.WritePropertyName("Changed");
			writer.WriteValue(typedValue.Changed);
			writer.WritePropertyName("Created");
			writer.WriteValue(typedValue.Created);

			writer.WritePropertyName("EndPointType");

			if (typedValue.EndPointType is not null)
			{
				// The nested converter writes straight into the same writer, so its object becomes
				// the value of the EndPointType property just named.
				var endpointTypeConverter = new EndPointTypeSimpleJsonConverter();
				endpointTypeConverter.WriteJson(writer, typedValue.EndPointType, serializer);
			}
			else
			{
				writer.WriteNull();
			}

			writer.WritePropertyName("LogAgent");

			if (typedValue.LogAgent is not null)
			{
				// Same pattern for LogAgent; the else branch writes null so the named property
				// always has a value.
				var logAgentConverter = new LogAgentSimpleJsonConverter();
				logAgentConverter.WriteJson(writer, typedValue.LogAgent, serializer);
			}
			else
			{
				writer.WriteNull();
			}

			writer.WriteEndObject();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// Only writing is implemented; any attempt to read through this converter throws.
			throw new NotSupportedException();
		}

		public override bool CanConvert(Type objectType)
		{
			return true;
		}
	}
}
