/*
 * Writes a Contract as a reduced JSON object with id, name, description, renaming, deletion and
 * audit fields. Service and System follow as nested objects from their own reduced converters, or
 * null when absent. Reading throws, and CanConvert returns true for every type. A value of another
 * type fails the cast, and a null value throws on the first field read.
 */
using Gallerel.Libraries.Model.Config;
using Newtonsoft.Json;

namespace Gallerel.WebClientCore.JsonConverters
{
	/// <summary>
	/// SEQ log format does not handles <see cref="Libraries.Model.Config.Contract"/> <see cref="Newtonsoft.Json.JsonConverter"/>.
	/// <see cref="Newtonsoft.Json.JsonSerializerSettings.ReferenceLoopHandling"/> does not work as it truncates the object. 
	/// Writes a reduced version..
	/// </summary>
	public class ContractSimpleJsonConverter : Newtonsoft.Json.JsonConverter
	{
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var typedValue = (Contract)value;

			writer.WriteStartObject();
			writer.WritePropertyName("ContractId");
			writer.WriteValue(typedValue.ContractId);
			writer.WritePropertyName("Name");
			writer.WriteValue(typedValue.Name);
			writer.WritePropertyName("Description");
			writer.WriteValue(typedValue.Description);
			writer.WritePropertyName("ArtifactRenaming");
			writer.WriteValue(typedValue.ArtifactRenaming);
			writer.WritePropertyName("IsDeleted");
			writer.WriteValue(typedValue.IsDeleted);
			writer.WritePropertyName("Changed");
			writer.WriteValue(typedValue.Changed);
			writer.WritePropertyName("Created");
			writer.WriteValue(typedValue.Created);

			writer.WritePropertyName("Service");

			if (typedValue.Service is not null)
			{
				// The nested converter writes directly after the Service property name, so exactly
				// one value follows it; the else branch supplies null.
				var serviceConverter = new ServiceSimpleJsonConverter();
				serviceConverter.WriteJson(writer, typedValue.Service, serializer);
			}
			else
			{
				writer.WriteNull();
			}

			writer.WritePropertyName("System");

			if (typedValue.System is not null)
			{
				// System is handled the same way through SystemSimpleJsonConverter.
				var systemConverter = new SystemSimpleJsonConverter();
				systemConverter.WriteJson(writer, typedValue.System, serializer);
			}
			else
			{
				writer.WriteNull();
			}

			writer.WriteEndObject();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}

		public override bool CanConvert(Type objectType)
		{
			return true;
		}
	}
}
