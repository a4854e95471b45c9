/*
 * Writes Permission objects, or lists of them, to JSON by hand. WriteJson picks a path by the
 * runtime type of the value. WriteObject writes one object and calls WriteList for any child
 * permissions. WriteList writes an array by calling WriteObject for each entry, so nested trees
 * are written recursively. WriteList is internal so other converters can reuse the same format.
 */
using Gallerel.Libraries.Model.Config;
using Newtonsoft.Json;
using System.Collections.Generic;

#pragma warning disable 1591

namespace Gallerel.WebApiCore.JsonConverters
{
    public class Permission_JsonConverter : OutputJsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is Permission permission)
                WriteObject(writer, permission);
            else if (value is List<Permission> permissions)
                WriteList(writer, permissions);
        }

        private static void WriteObject(
            JsonWriter writer,
            Permission permission)
        {
            writer.WriteStartObject();

            writer.WritePropertyName("ObjectType");
            writer.WriteValue(permission.ObjectType);

            // ObjectId is left out entirely when it has no value, instead of being written as
            // null.
            if (permission.ObjectId.HasValue)
            {
                writer.WritePropertyName("ObjectId");
                writer.WriteValue(permission.ObjectId.Value);
            }

            // The nested object is serialized with JsonConvert's defaults rather than the passed
            // serializer, then inserted as raw JSON text.
            if (permission.Object != null)
            {
                var tmpObject = JsonConvert.SerializeObject(permission.Object);
                writer.WritePropertyName("Object");
                writer.WriteRawValue(tmpObject);
            }

            // A null or empty child list omits the property, so leaf permissions have no
            // Permissions key at all.
            if (permission.Permissions != null && permission.Permissions.Count > 0)
            {
                writer.WritePropertyName("Permissions");
                WriteList(writer, permission.Permissions);
            }

            // Permitted is written for every permission, whatever the other fields hold.
            writer.WritePropertyName("Permitted");
            writer.WriteValue(permission.Permitted);

            writer.WriteEndObject();
        }

        internal static void WriteList(JsonWriter writer, List<Permission> self)
        {
            if (self is not null)
            {
                writer.WriteStartArray();
                foreach (var v in self)
                    WriteObject(writer, v);

                writer.WriteEndArray();
            }
            else
            {
                // A null list becomes a JSON null, while an empty list becomes [].
                writer.WriteNull();
            }
        }

        public override bool CanConvert(System.Type objectType)
        {
            return objectType == typeof(Permission) ||
                   objectType == typeof(List<Permission>);
        }
    }
}
