/*
 * Writes a Service to JSON as its scalar fields plus a nested System object, which is delegated to
 * the system converter. The property name is written here and the nested converter supplies the
 * value. Reading throws, and CanConvert accepts any type.
 */
using Newtonsoft.Json;
using System;

namespace Gallerel.WebClientCore.JsonConverters
{
    public class ServiceSimpleJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            // Any value that is not a Service fails this cast.
            var service = (Libraries.Model.Config.Service)value;

            writer.WriteStartObject();

            writer.WritePropertyName("ServiceId"); writer.WriteValue(service.ServiceId);
            writer.WritePropertyName("Name"); writer.WriteValue(service.Name);
            writer.WritePropertyName("Description"); writer.WriteValue(service.Description);
            writer.WritePropertyName("ArtifactRenaming"); writer.WriteValue(service.ArtifactRenaming);
            writer.WritePropertyName("Direction"); writer.WriteValue(service.Direction);
            writer.WritePropertyName("IsDeleted"); writer.WriteValue(service.IsDeleted);
            writer.WritePropertyName("Changed"); writer.WriteValue(service.Changed);
            // Changed and Created are written by the writer itself, so their date format follows
            // the writer's settings.
            writer.WritePropertyName("Created"); writer.WriteValue(service.Created);

            // Include System
            writer.WritePropertyName("System");
            // The nested converter is called directly rather than through the serializer, and it
            // writes a complete object as the value of "System"; a missing system is written as
            // null.
            if (service.System != null)
            {
                var systemConverter = new SystemSimpleJsonConverter();
                systemConverter.WriteJson(writer, service.System, serializer);
            }
            else
            {
                writer.WriteNull();
            }

            writer.WriteEndObject();
        }

        public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            // Write-only: deserializing through this converter throws.
            throw new NotImplementedException();
        }

        public override Boolean CanConvert(Type objectType)
        {
            // Accepts every type; selection depends on where the converter is attached.
            return true;
        }
    }
}
