/*
 * Writes a MonitorView to JSON as a flat object of its scalar fields plus three child collections
 * (UserPermissions, Integrations, Tags). Each element of those collections is handed straight to a
 * dedicated small converter, so the output holds only the fields those converters pick and not the
 * whole object graph. Reading is not supported, and CanConvert accepts any type, so which values
 * reach this converter depends entirely on how callers attach it.
 */
using Newtonsoft.Json;
using System;

namespace Gallerel.WebClientCore.JsonConverters
{
    public class MonitorViewSimpleJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            // Any value that is not a MonitorView fails this cast.
            var monitorView = (Libraries.Model.Config.MonitorView)value;

            writer.WriteStartObject();

            // Skip all relations.
            writer.WritePropertyName("MonitorViewId"); writer.WriteValue(monitorView.MonitorViewId);
            writer.WritePropertyName("Name"); writer.WriteValue(monitorView.Name);
            writer.WritePropertyName("Description"); writer.WriteValue(monitorView.Description);
            writer.WritePropertyName("WebSite"); writer.WriteValue(monitorView.WebSite);
            writer.WritePropertyName("StatusCode"); writer.WriteValue(monitorView.StatusCode);
            writer.WritePropertyName("LastStatusCodeChange"); writer.WriteValue(monitorView.LastStatusCodeChange);
            writer.WritePropertyName("Changed"); writer.WriteValue(monitorView.Changed);
            writer.WritePropertyName("Created"); writer.WriteValue(monitorView.Created);

            // Include minimal Permissions using SimpleJsonConverter
            writer.WritePropertyName("UserPermissions");
            // A null collection becomes JSON null, while an empty one becomes [], so clients can
            // tell the two apart.
            if (monitorView.UserPermissions != null)
            {
                // The per-element converter is called directly rather than through the serializer,
                // so serializer settings and converter lookup do not decide how permissions are
                // shaped.
                var permsConverter = new PermissionsSimpleJsonConverter();
                writer.WriteStartArray();
                foreach (var perm in monitorView.UserPermissions)
                {
                    permsConverter.WriteJson(writer, perm, serializer);
                }
                writer.WriteEndArray();
            }
            else
            {
                writer.WriteNull();
            }
            // Include minimal Integrations using SimpleJsonConverter
            writer.WritePropertyName("Integrations");
            if (monitorView.Integrations != null)
            {
                // Integrations follow the same pattern: null is written as null, and each element
                // is written by the integration converter inside an array.
                var integrationsConverter = new IntegrationSimpleJsonConverter();
                writer.WriteStartArray();
                foreach (var integration in monitorView.Integrations)
                {
                    integrationsConverter.WriteJson(writer, integration, serializer);
                }
                writer.WriteEndArray();
            }
            else
            {
                writer.WriteNull();
            }
            // Include minimal Tags using SimpleJsonConverter
            writer.WritePropertyName("Tags");
            if (monitorView.Tags != null)
            {
                // Tags likewise; each element is reduced to the id and name that the tag converter
                // writes.
                var tagsConverter = new TagSimpleJsonConverter();
                writer.WriteStartArray();
                foreach (var tag in monitorView.Tags)
                {
                    tagsConverter.WriteJson(writer, tag, serializer);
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
            // Write-only: deserializing through this converter throws.
            throw new NotImplementedException();
        }

        public override Boolean CanConvert(Type objectType)
        {
            // Returning true for every type means the converter is used for whatever property or
            // type it is registered against.
            return true;
        }
    }
}
