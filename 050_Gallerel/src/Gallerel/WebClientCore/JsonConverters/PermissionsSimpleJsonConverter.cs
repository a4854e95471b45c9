/*
 * Writes a Permission and its nested child permissions to JSON as a tree of small objects with
 * four scalar fields each. Children are written by calling the same method recursively, so the
 * output nests exactly as deep as the Permissions collections do. Reading throws, and CanConvert
 * accepts any type.
 */
using Newtonsoft.Json;
using System;

namespace Gallerel.WebClientCore.JsonConverters

{
    public class PermissionsSimpleJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            // Each node, including every child reached by recursion, must be a Permission or the
            // cast fails.
            var permission = (Libraries.Model.Config.Permission)value;

            writer.WriteStartObject();

            // Skip all relations.
            writer.WritePropertyName("PermissionId"); writer.WriteValue(permission.PermissionId);
            writer.WritePropertyName("ObjectType"); writer.WriteValue(permission.ObjectType);
            writer.WritePropertyName("ObjectId"); writer.WriteValue(permission.ObjectId);
            writer.WritePropertyName("Permitted"); writer.WriteValue(permission.Permitted);

            // Write the Permissions collection if it exists
            writer.WritePropertyName("Permissions");
            // Recursion stops at a null or empty Permissions collection. With no cycle check, the
            // input must form a tree.
            if (permission.Permissions != null)
            {
                writer.WriteStartArray();
                foreach (var childPermission in permission.Permissions)
                {
                    // Recursively write each child permission with this converter
                    WriteJson(writer, childPermission, serializer);
                }
                writer.WriteEndArray();
            }
            else
            {
                writer.WriteNull();
            }

            writer.WriteEndObject();
        }

        public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            // Deserializing with this converter is not supported.
            throw new NotImplementedException();
        }

        public override Boolean CanConvert(Type objectType)
        {
            return true;
        }
    }
}
