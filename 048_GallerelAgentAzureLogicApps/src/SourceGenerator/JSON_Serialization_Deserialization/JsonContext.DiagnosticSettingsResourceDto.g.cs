namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
    using global::System;
    using global::System.Buffers;
    using global::System.Collections.Generic;
    using global::System.Runtime.CompilerServices;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;
#nullable enable

    public partial class JsonContext
    {
        /// <summary>
        /// Defines how ListLocationDto should be serialized and deserialized.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationDto>> ListLocationDto
        {
            get => _ListLocationDto ?? (_ListLocationDto = Create_ListLocationDto(Options, makeReadOnly: true));
        }

        private JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationDto>> Create_ListLocationDto(global::System.Text.Json.JsonSerializerOptions options, bool makeReadOnly)
        {
            JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationDto>> info;
            JsonConverter? runtimeConverter;
            if (options.Converters.Count > 0 && (runtimeConverter = GetRuntimeProvidedCustomConverter(options, typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationDto>))) != null)
            {
                info = JsonMetadataServices.CreateValueInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationDto>>(options, runtimeConverter);
            }
            else
            {
                var objectInfo = new JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationDto>>
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationDto>() ,
                    NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.Strict,
                    SerializeHandler = ListLocationDtoSerializeHandler,
                };

                info = JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationDto>, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationDto>(options, objectInfo);
            }

            if (makeReadOnly)
            {
                info.MakeReadOnly();
            }

            return info;
        }

        private void ListLocationDtoSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationDto>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                LocationDtoSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Defines how AzureApiLocationsResponse should be serialized and deserialized.
        /// </summary>
        public JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiLocationsResponse> AzureApiLocationsResponse
        {
            get => _AzureApiLocationsResponse ?? (_AzureApiLocationsResponse = Create_AzureApiLocationsResponse(Options, makeReadOnly: true));
        }

        private JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiLocationsResponse> Create_AzureApiLocationsResponse(global::System.Text.Json.JsonSerializerOptions options, bool makeReadOnly)
        {
            JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiLocationsResponse> info;
            JsonConverter? runtimeConverter;
            if (options.Converters.Count > 0 && (runtimeConverter = GetRuntimeProvidedCustomConverter(options, typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiLocationsResponse))) != null)
            {
                info = JsonMetadataServices.CreateValueInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiLocationsResponse>(options, runtimeConverter);
            }
            else
            {
                var objectInfo = new JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiLocationsResponse>
                {
                    ObjectCreator = static () => new global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiLocationsResponse() ,
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => AzureApiLocationsResponsePropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.Strict,
                    SerializeHandler = AzureApiLocationsResponseSerializeHandler
                };

                info = JsonMetadataServices.CreateObjectInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiLocationsResponse>(options, objectInfo);
            }

            if (makeReadOnly)
            {
                info.MakeReadOnly();
            }

            return info;
        }

        private static JsonPropertyInfo[] AzureApiLocationsResponsePropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[1];

            var info0 = new JsonPropertyInfoValues<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationDto>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiLocationsResponse),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiLocationsResponse)obj).Locations ,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiLocationsResponse)obj).Locations = value! ,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Locations",
                JsonPropertyName = "value"
            };
            var property0 = JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationDto>>(options, info0);
            properties[0] = property0;

            return properties;
        }

        private void AzureApiLocationsResponseSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiLocationsResponse? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WritePropertyName(PropName_value);
            ListLocationDtoSerializeHandler(writer, value.Locations);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Defines how ListDiagnosticSettingsResourceDto should be serialized and deserialized.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.DiagnosticSettingsResourceDto>> ListDiagnosticSettingsResourceDto
        {
            get => _ListDiagnosticSettingsResourceDto ?? (_ListDiagnosticSettingsResourceDto = Create_ListDiagnosticSettingsResourceDto(Options, makeReadOnly: true));
        }

        private JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.DiagnosticSettingsResourceDto>> Create_ListDiagnosticSettingsResourceDto(global::System.Text.Json.JsonSerializerOptions options, bool makeReadOnly)
        {
            JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.DiagnosticSettingsResourceDto>> info;
            JsonConverter? runtimeConverter;
            if (options.Converters.Count > 0 && (runtimeConverter = GetRuntimeProvidedCustomConverter(options, typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.DiagnosticSettingsResourceDto>))) != null)
            {
                info = JsonMetadataServices.CreateValueInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.DiagnosticSettingsResourceDto>>(options, runtimeConverter);
            }
            else
            {
                var objectInfo = new JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.DiagnosticSettingsResourceDto>>
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.DiagnosticSettingsResourceDto>() ,
                    NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.Strict,
                    SerializeHandler = ListDiagnosticSettingsResourceDtoSerializeHandler,
                };

                info = JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.DiagnosticSettingsResourceDto>, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.DiagnosticSettingsResourceDto>(options, objectInfo);
            }

            if (makeReadOnly)
            {
                info.MakeReadOnly();
            }

            return info;
        }

        private void ListDiagnosticSettingsResourceDtoSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.DiagnosticSettingsResourceDto>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                DiagnosticSettingsResourceDtoSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Defines how AzureDiagnosticSettingsResourceResponse should be serialized and deserialized.
        /// </summary>
        public JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureDiagnosticSettingsResourceResponse> AzureDiagnosticSettingsResourceResponse
        {
            get => _AzureDiagnosticSettingsResourceResponse ?? (_AzureDiagnosticSettingsResourceResponse = Create_AzureDiagnosticSettingsResourceResponse(Options, makeReadOnly: true));
        }

        private JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureDiagnosticSettingsResourceResponse> Create_AzureDiagnosticSettingsResourceResponse(global::System.Text.Json.JsonSerializerOptions options, bool makeReadOnly)
        {
            JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureDiagnosticSettingsResourceResponse> info;
            JsonConverter? runtimeConverter;
            if (options.Converters.Count > 0 && (runtimeConverter = GetRuntimeProvidedCustomConverter(options, typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureDiagnosticSettingsResourceResponse))) != null)
            {
                info = JsonMetadataServices.CreateValueInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureDiagnosticSettingsResourceResponse>(options, runtimeConverter);
            }
            else
            {
                var objectInfo = new JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureDiagnosticSettingsResourceResponse>
                {
                    ObjectCreator = static () => new global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureDiagnosticSettingsResourceResponse() ,
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => AzureDiagnosticSettingsResourceResponsePropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.Strict,
                    SerializeHandler = AzureDiagnosticSettingsResourceResponseSerializeHandler
                };

                info = JsonMetadataServices.CreateObjectInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureDiagnosticSettingsResourceResponse>(options, objectInfo);
            }

            if (makeReadOnly)
            {
                info.MakeReadOnly();
            }

            return info;
        }

        private static JsonPropertyInfo[] AzureDiagnosticSettingsResourceResponsePropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[1];

            var info0 = new JsonPropertyInfoValues<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.DiagnosticSettingsResourceDto>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureDiagnosticSettingsResourceResponse),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureDiagnosticSettingsResourceResponse)obj).DiagnosticSettingsResources ,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureDiagnosticSettingsResourceResponse)obj).DiagnosticSettingsResources = value! ,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DiagnosticSettingsResources",
                JsonPropertyName = "value"
            };
            var property0 = JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.DiagnosticSettingsResourceDto>>(options, info0);
            properties[0] = property0;

            return properties;
        }

        private void AzureDiagnosticSettingsResourceResponseSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureDiagnosticSettingsResourceResponse? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WritePropertyName(PropName_value);
            ListDiagnosticSettingsResourceDtoSerializeHandler(writer, value.DiagnosticSettingsResources);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Defines how Health should be serialized and deserialized.
        /// </summary>
        public JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Health> Health
        {
            get => _Health ?? (_Health = Create_Health(Options, makeReadOnly: true));
        }

        private JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Health> Create_Health(global::System.Text.Json.JsonSerializerOptions options, bool makeReadOnly)
        {
            JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Health> info;
            JsonConverter? runtimeConverter;
            if (options.Converters.Count > 0 && (runtimeConverter = GetRuntimeProvidedCustomConverter(options, typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Health))) != null)
            {
                info = JsonMetadataServices.CreateValueInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Health>(options, runtimeConverter);
            }
            else
            {
                var objectInfo = new JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Health>
                {
                    ObjectCreator = static () => new global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Health() ,
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => HealthPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.Strict,
                    SerializeHandler = HealthSerializeHandler
                };

                info = JsonMetadataServices.CreateObjectInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Health>(options, objectInfo);
            }

            if (makeReadOnly)
            {
                info.MakeReadOnly();
            }

            return info;
        }

        private static JsonPropertyInfo[] HealthPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[1];

            var info0 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Health),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Health)obj).State ,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Health)obj).State = value! ,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "State",
                JsonPropertyName = "state"
            };
            var property0 = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            properties[0] = property0;

            return properties;
        }

        private void HealthSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Health? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString(PropName_state, value.State!);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Defines how StandardWorkflowProperties should be serialized and deserialized.
        /// </summary>
        public JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkflowProperties> StandardWorkflowProperties
        {
            get => _StandardWorkflowProperties ?? (_StandardWorkflowProperties = Create_StandardWorkflowProperties(Options, makeReadOnly: true));
        }
    }
}
