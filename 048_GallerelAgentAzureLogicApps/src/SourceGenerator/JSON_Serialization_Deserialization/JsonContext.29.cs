#pragma warning disable CS8669

namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;
    using Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi;

    public partial class JsonContext : JsonSerializerContext
    {
        /// <summary>
        /// Builds the property table from the given options; each JsonPropertyInfoValues entry
        /// pairs a CLR property with its JSON name and static accessors that avoid reflection.
        /// </summary>
        private static JsonPropertyInfo[] ActionCorrelationDTOPropInit(JsonSerializerOptions options)
        {
            // The array has exactly three slots, filled in index order below; adding a property
            // means resizing it.
            var properties = new JsonPropertyInfo[3];
            // PropertyName is the CLR member and JsonPropertyName the camel-case JSON key; a null
            // Converter lets the options supply the default string converter.
            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ActionCorrelationDTO),
                Converter = null,
                Getter = static obj => ((ActionCorrelationDTO)obj).ActionTrackingId,
                Setter = static (obj, value) => ((ActionCorrelationDTO)obj).ActionTrackingId = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ActionTrackingId",
                JsonPropertyName = "actionTrackingId"
            };

            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CorrelationDTO),
                Converter = null,
                Getter = static obj => ((CorrelationDTO)obj).ClientTrackingId,
                Setter = static (obj, value) => ((CorrelationDTO)obj).ClientTrackingId = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ClientTrackingId",
                JsonPropertyName = "clientTrackingId"
            };
            var info2 = new JsonPropertyInfoValues<System.Guid>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CorrelationDTO),
                Converter = null,
                Getter = static obj => ((CorrelationDTO)obj).ActionTrackingId,
                Setter = static (obj, value) => ((CorrelationDTO)obj).ActionTrackingId = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ActionTrackingId",
                JsonPropertyName = "actionTrackingId"
            };

            // CreatePropertyInfo turns each description into live metadata bound to these options.
            properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            properties[2] = JsonMetadataServices.CreatePropertyInfo<System.Guid>(options, info2);

            return properties;
        }

        /// <summary>
        /// Writes an instance straight to the writer without going through the property metadata.
        /// </summary>
        private void ActionCorrelationDTOSerializeHandler(Utf8JsonWriter writer, ActionCorrelationDTO value)
        {
            // A null DTO becomes a JSON null literal, not an empty object.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // Utf8JsonWriter writes a JSON null for a null string value, so a missing ID still
            // produces its key.
            writer.WriteString(PropName_actionTrackingId, value.ActionTrackingId);
            writer.WriteString(PropName_clientTrackingId, value.ClientTrackingId);

            writer.WriteEndObject();
        }
        public JsonTypeInfo<WorkflowRunActionPropertiesDTO> WorkflowRunActionPropertiesDTO
        {
            // The ??= builds the metadata on first access and returns the cached read-only
            // instance afterwards.
            get => _WorkflowRunActionPropertiesDTO ??= Create_WorkflowRunActionPropertiesDTO(Options, makeReadOnly: true);
        }

        private JsonTypeInfo<WorkflowRunActionPropertiesDTO> Create_WorkflowRunActionPropertiesDTO(JsonSerializerOptions options, bool makeReadOnly)
        {
            JsonTypeInfo<WorkflowRunActionPropertiesDTO> objectInfo = null;
            JsonConverter customConverter;
            // The count check skips the converter lookup entirely when the options register no
            // converters.
            if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(WorkflowRunActionPropertiesDTO))) != null)
            {
                // A matching custom converter takes over the whole type, so no property metadata
                // or serialize handler is built.
                objectInfo = JsonMetadataServices.CreateValueInfo<WorkflowRunActionPropertiesDTO>(options, customConverter);
            }
            else
            {
                var objectInfoValues = new JsonObjectInfoValues<WorkflowRunActionPropertiesDTO>
                {
                    ObjectCreator = static () => new WorkflowRunActionPropertiesDTO(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => WorkflowRunActionPropertiesDTOPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = JsonNumberHandling.Strict,
                    SerializeHandler = WorkflowRunActionPropertiesDTOSerializeHandler
                };

                objectInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfoValues);
            }

            // Once made read-only, the metadata can no longer be modified, which suits an instance
            // cached and reused for every call.
            if (makeReadOnly)
            {
                objectInfo.MakeReadOnly();
            }
            return objectInfo;
        }
    }
}
