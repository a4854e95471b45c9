using Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub;
using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
    /// <summary>
    /// Source Generator for JSON serialization and deserialization.
    /// </summary>
    [JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Default, PropertyNamingPolicy = JsonKnownNamingPolicy.Unspecified)]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.ViewModels.DiagnosticSettingsDeleteModel))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.DiagnosticSettingsResourceDto))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.ViewModels.DiagnosticsSettingsEditModel))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiResourceGroupResponse))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiWorkflowResponse))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiWebsiteResponse))]
    [JsonSerializable(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection))]
    [JsonSerializable(typeof(Gallerel.Libraries.Models.Generic.Mustache.Actions.Action))]
    [JsonSerializable(typeof(Gallerel.Libraries.Models.Generic.AutoFields.RemoteConfiguration))]
    [JsonSerializable(typeof(Gallerel.Libraries.Models.Generic.File.Transfer))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Settings.SettingsModel))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Settings.SettingsJsonModel))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiLocationsResponse))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationDto))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureDiagnosticSettingsResourceResponse))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiStandardWorkflowResponse))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiBatchRequest))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AppSettingsDTO))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.ApiCollectionDto))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunDTO))]
    [JsonSerializable(typeof(AzureApiWorkflowRunActionRepetitionResponse))]
    [JsonSerializable(typeof(BatchResponsesList))]
    [JsonSerializable(typeof(WorkflowRuntimeLog))]
    [JsonSerializable(typeof(EventHubRecords<WorkflowRuntimeLog>))]
    [JsonSerializable(typeof(List<WorkflowRuntimeLog>))]
    [JsonSerializable(typeof(JsonElement))]

    [GeneratedCode("System.Text.Json.SourceGeneration", "7.0.9.7226")]
    public partial class JsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        private static JsonPropertyInfo[] WorkflowDTOPropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[5];

            var info0 = new JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(WorkflowDTO),
                Converter = null,
                Getter = static obj => ((WorkflowDTO)obj).Id,
                Setter = static (obj, value) => ((WorkflowDTO)obj).Id = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Id",
                JsonPropertyName = "id"
            };

            var info0JsonPropertyInfo = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            properties[0] = info0JsonPropertyInfo;

            var info1 = new JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(WorkflowDTO),
                Converter = null,
                Getter = static obj => ((WorkflowDTO)obj).Name,
                Setter = static (obj, value) => ((WorkflowDTO)obj).Name = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Name",
                JsonPropertyName = "name"
            };

            var info1JsonPropertyInfo = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            properties[1] = info1JsonPropertyInfo;

            var info2 = new JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(WorkflowDTO),
                Converter = null,
                Getter = static obj => ((WorkflowDTO)obj).Type,
                Setter = static (obj, value) => ((WorkflowDTO)obj).Type = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Type",
                JsonPropertyName = "type"
            };

            var info2JsonPropertyInfo = JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            properties[2] = info2JsonPropertyInfo;

            var info3 = new JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(WorkflowDTO),
                Converter = null,
                Getter = static obj => ((WorkflowDTO)obj).Location,
                Setter = static (obj, value) => ((WorkflowDTO)obj).Location = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Location",
                JsonPropertyName = "location"
            };

            var info3JsonPropertyInfo = JsonMetadataServices.CreatePropertyInfo<string>(options, info3);
            properties[3] = info3JsonPropertyInfo;

            var info4 = new JsonPropertyInfoValues<WorkflowPropertiesDTO>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(WorkflowDTO),
                Converter = null,
                Getter = static obj => ((WorkflowDTO)obj).Properties,
                Setter = static (obj, value) => ((WorkflowDTO)obj).Properties = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Properties",
                JsonPropertyName = "properties"
            };

            var info4JsonPropertyInfo = JsonMetadataServices.CreatePropertyInfo<WorkflowPropertiesDTO>(options, info4);
            properties[4] = info4JsonPropertyInfo;

            return properties;
        }

        private void WorkflowDTOSerializeHandler(Utf8JsonWriter writer, WorkflowDTO value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WriteString(PropName_id, value.Id);
            writer.WriteString(PropName_name, value.Name);
            writer.WriteString(PropName_type, value.Type);
            writer.WriteString(PropName_location, value.Location);

            writer.WritePropertyName(PropName_properties);
            WorkflowPropertiesDTOSerializeHandler(writer, value.Properties);

            writer.WriteEndObject();
        }

        public JsonTypeInfo<List<WorkflowDTO>> ListWorkflowDTO
        {
            get => _ListWorkflowDTO ??= Create_ListWorkflowDTO(Options, makeReadOnly: true);
        }

        private JsonTypeInfo<List<WorkflowDTO>> Create_ListWorkflowDTO(JsonSerializerOptions options, bool makeReadOnly)
        {
            JsonTypeInfo<List<WorkflowDTO>> info = null;
            JsonConverter customConverter = null;
            if (options.Converters.Count > 0)
            {
                customConverter = GetRuntimeProvidedCustomConverter(options, typeof(List<WorkflowDTO>));
            }

            if (customConverter != null)
            {
                info = JsonMetadataServices.CreateValueInfo<List<WorkflowDTO>>(options, customConverter);
            }
            else
            {
                var objectInfo = new JsonCollectionInfoValues<List<WorkflowDTO>>()
                {
                    ObjectCreator = () => new List<WorkflowDTO>(),
                    NumberHandling = JsonNumberHandling.Strict,
                    SerializeHandler = ListWorkflowDTOSerializeHandler
                };

                info = JsonMetadataServices.CreateListInfo<List<WorkflowDTO>, WorkflowDTO>(options, objectInfo);
            }

            if (makeReadOnly)
            {
                info.MakeReadOnly();
            }

            return info;
        }

        private void ListWorkflowDTOSerializeHandler(Utf8JsonWriter writer, List<WorkflowDTO> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                WorkflowDTOSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }

        public JsonTypeInfo<AzureApiWorkflowResponse> AzureApiWorkflowResponse
        {
            get => _AzureApiWorkflowResponse ??= Create_AzureApiWorkflowResponse(Options, makeReadOnly: true);
        }

        private JsonTypeInfo<AzureApiWorkflowResponse> Create_AzureApiWorkflowResponse(JsonSerializerOptions options, bool makeReadOnly)
        {
            JsonTypeInfo<AzureApiWorkflowResponse> info = null;
            JsonConverter customConverter = null;
            if (options.Converters.Count > 0)
            {
                customConverter = GetRuntimeProvidedCustomConverter(options, typeof(AzureApiWorkflowResponse));
            }

            if (customConverter != null)
            {
                info = JsonMetadataServices.CreateValueInfo<AzureApiWorkflowResponse>(options, customConverter);
            }
            else
            {
                var objectInfo = new JsonObjectInfoValues<AzureApiWorkflowResponse>()
                {
                    ObjectCreator = () => new AzureApiWorkflowResponse(),
                    PropertyMetadataInitializer = _ => AzureApiWorkflowResponsePropInit(options),
                    NumberHandling = JsonNumberHandling.Strict,
                    SerializeHandler = AzureApiWorkflowResponseSerializeHandler
                };

                info = JsonMetadataServices.CreateObjectInfo<AzureApiWorkflowResponse>(options, objectInfo);
            }

            if (makeReadOnly)
            {
                info.MakeReadOnly();
            }

            return info;
        }

        private static JsonPropertyInfo[] AzureApiWorkflowResponsePropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[2];

            var info0 = new JsonPropertyInfoValues<List<WorkflowDTO>>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(AzureApiWorkflowResponse),
                Converter = null,
                Getter = static obj => ((AzureApiWorkflowResponse)obj).Workflows,
                Setter = static (obj, value) => ((AzureApiWorkflowResponse)obj).Workflows = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Workflows",
                JsonPropertyName = "value"
            };

            var info0JsonPropertyInfo = JsonMetadataServices.CreatePropertyInfo<List<WorkflowDTO>>(options, info0);
            properties[0] = info0JsonPropertyInfo;

            var info1 = new JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(AzureApiWorkflowResponse),
                Converter = null,
                Getter = static obj => ((AzureApiWorkflowResponse)obj).NextLink,
                Setter = static (obj, value) => ((AzureApiWorkflowResponse)obj).NextLink = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "NextLink",
                JsonPropertyName = "nextLink"
            };

            var info1JsonPropertyInfo = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            properties[1] = info1JsonPropertyInfo;

            return properties;
        }

        private void AzureApiWorkflowResponseSerializeHandler(Utf8JsonWriter writer, AzureApiWorkflowResponse value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WritePropertyName(PropName_value);
            ListWorkflowDTOSerializeHandler(writer, value.Workflows);

            writer.WriteString(PropName_nextLink, value.NextLink);

            writer.WriteEndObject();
        }

        public JsonTypeInfo<List<string>> ListString
        {
            get => _ListString ??= Create_ListString(Options, makeReadOnly: true);
        }

        private JsonTypeInfo<List<string>> Create_ListString(JsonSerializerOptions options, bool makeReadOnly)
        {
            JsonTypeInfo<List<string>> info = null;
            JsonConverter customConverter = null;
            if (options.Converters.Count > 0)
            {
                customConverter = GetRuntimeProvidedCustomConverter(options, typeof(List<string>));
            }

            if (customConverter != null)
            {
                info = JsonMetadataServices.CreateValueInfo<List<string>>(options, customConverter);
            }
            else
            {
                var objectInfo = new JsonCollectionInfoValues<List<string>>()
                {
                    ObjectCreator = () => new List<string>(),
                    NumberHandling = JsonNumberHandling.Strict,
                    SerializeHandler = ListStringSerializeHandler
                };

                info = JsonMetadataServices.CreateListInfo<List<string>, string>(options, objectInfo);
            }

            if (makeReadOnly)
            {
                info.MakeReadOnly();
            }

            return info;
        }

        private void ListStringSerializeHandler(Utf8JsonWriter writer, List<string> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                writer.WriteStringValue(value[i]);
            }
            writer.WriteEndArray();
        }

        public JsonTypeInfo<NameValue> NameValue
        {
            get => _NameValue ??= Create_NameValue(Options, makeReadOnly: true);
        }

        private JsonTypeInfo<NameValue> Create_NameValue(JsonSerializerOptions options, bool makeReadOnly)
        {
            JsonTypeInfo<NameValue> info = null;
            JsonConverter customConverter = null;
            if (options.Converters.Count > 0)
            {
                customConverter = GetRuntimeProvidedCustomConverter(options, typeof(NameValue));
            }

            if (customConverter != null)
            {
                info = JsonMetadataServices.CreateValueInfo<NameValue>(options, customConverter);
            }
            else
            {
                var objectInfo = new JsonObjectInfoValues<NameValue>()
                {
                    ObjectCreator = () => new NameValue(),
                    PropertyMetadataInitializer = _ => NameValuePropInit(options),
                    NumberHandling = JsonNumberHandling.Strict,
                    SerializeHandler = NameValueSerializeHandler
                };

                info = JsonMetadataServices.CreateObjectInfo<NameValue>(options, objectInfo);
            }

            if (makeReadOnly)
            {
                info.MakeReadOnly();
            }

            return info;
        }
    }
}
