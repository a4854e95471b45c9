/*
 * Writes a System to JSON as a single flat object of seven scalar fields, with no relations. The
 * service converter calls it directly for nested systems.
 */
using Newtonsoft.Json;
using System;

namespace Gallerel.WebClientCore.JsonConverters
{
    public class SystemSimpleJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            // A value that is not a System fails the cast; a null value fails at the first
            // property access, because callers such as the service converter check for null first.
            var system = (Libraries.Model.Config.System)value;

            writer.WriteStartObject();

            writer.WritePropertyName("SystemId"); writer.WriteValue(system.SystemId);
            writer.WritePropertyName("Name"); writer.WriteValue(system.Name);
            writer.WritePropertyName("Description"); writer.WriteValue(system.Description);
            writer.WritePropertyName("ArtifactRenaming"); writer.WriteValue(system.ArtifactRenaming);
            writer.WritePropertyName("IsDeleted"); writer.WriteValue(system.IsDeleted);
            writer.WritePropertyName("Changed"); writer.WriteValue(system.Changed);
            // Only scalar fields are emitted, so this object never nests further.
            writer.WritePropertyName("Created"); writer.WriteValue(system.Created);

            writer.WriteEndObject();
        }

        public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            // Write-only: deserializing through this converter throws.
            throw new NotImplementedException();
        }

        public override Boolean CanConvert(Type objectType)
        {
            // Accepts every type, so the cast above is the effective type check.
            return true;
        }
    }
}
