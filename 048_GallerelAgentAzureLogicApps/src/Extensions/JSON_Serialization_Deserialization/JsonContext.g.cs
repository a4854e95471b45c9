#nullable enable
#pragma warning disable CS0618 // Ignore warnings calls to obsolete members, such as JsonSerializerOptions.IgnoreNullValues.
#pragma warning disable CS0219 // Ignore unused variables
#pragma warning disable IL2026 // Ignore RequiresUnreferencedCodeAttribute warnings
#pragma warning disable IL3050 // Ignore RequiresDynamicCodeAttribute warnings

namespace Gallerel.Agent.AzureLogicApps.Extensions.JSON_Serialization_Deserialization
{
    using global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
    using global::Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;
    using global::Gallerel.Agent.AzureLogicApps.Models.Settings;
    using global::Gallerel.Agent.AzureLogicApps.Models.ViewModels;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;

    /// <summary>
    /// Provides a source generated context for Json serialization metadata and contracts.
    /// </summary>
    public partial class JsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        private JsonTypeInfo<global::Gallerel.Contracts.Agent.ApiCollection.PaginationDto> Create_PaginationDto(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Gallerel.Contracts.Agent.ApiCollection.PaginationDto>(options, out JsonTypeInfo<global::Gallerel.Contracts.Agent.ApiCollection.PaginationDto>? jsonTypeInfo))
            {
                JsonObjectInfoValues<global::Gallerel.Contracts.Agent.ApiCollection.PaginationDto> objectInfo = new JsonObjectInfoValues<global::Gallerel.Contracts.Agent.ApiCollection.PaginationDto>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Gallerel.Contracts.Agent.ApiCollection.PaginationDto((long)args[0], (int)args[1], (int)args[2]),
                    PropertyMetadataInitializer = _ => PaginationDtoPropInit(options),
                    ConstructorParameterMetadataInitializer = PaginationDtoCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Gallerel.Contracts.Agent.ApiCollection.PaginationDto).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(long), typeof(int), typeof(int) }, null),
                    SerializeHandler = PaginationDtoSerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static JsonPropertyInfo[] PaginationDtoPropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[3];

            JsonPropertyInfoValues<long> info17 = new JsonPropertyInfoValues<long>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Contracts.Agent.ApiCollection.PaginationDto),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Contracts.Agent.ApiCollection.PaginationDto)obj).TotalNumberOfItemsAvailable,
                Setter = static (obj, value) => ((global::Gallerel.Contracts.Agent.ApiCollection.PaginationDto)obj).TotalNumberOfItemsAvailable = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TotalNumberOfItemsAvailable",
                JsonPropertyName = "TotalNumberOfItemsAvailable",
                AttributeProviderFactory = static () => typeof(global::Gallerel.Contracts.Agent.ApiCollection.PaginationDto).GetProperty("TotalNumberOfItemsAvailable", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(long), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info17);

            JsonPropertyInfoValues<int> info18 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Contracts.Agent.ApiCollection.PaginationDto),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Contracts.Agent.ApiCollection.PaginationDto)obj).Page,
                Setter = static (obj, value) => ((global::Gallerel.Contracts.Agent.ApiCollection.PaginationDto)obj).Page = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Page",
                JsonPropertyName = "Page",
                AttributeProviderFactory = static () => typeof(global::Gallerel.Contracts.Agent.ApiCollection.PaginationDto).GetProperty("Page", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info18);

            JsonPropertyInfoValues<int> info19 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Contracts.Agent.ApiCollection.PaginationDto),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Contracts.Agent.ApiCollection.PaginationDto)obj).NumberOfItems,
                Setter = static (obj, value) => ((global::Gallerel.Contracts.Agent.ApiCollection.PaginationDto)obj).NumberOfItems = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "NumberOfItems",
                JsonPropertyName = "NumberOfItems",
                AttributeProviderFactory = static () => typeof(global::Gallerel.Contracts.Agent.ApiCollection.PaginationDto).GetProperty("NumberOfItems", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info19);

            return properties;
        }

        private void PaginationDtoSerializeHandler(Utf8JsonWriter writer, global::Gallerel.Contracts.Agent.ApiCollection.PaginationDto? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteNumber(PropName_TotalNumberOfItemsAvailable, value.TotalNumberOfItemsAvailable);
            writer.WriteNumber(PropName_Page, value.Page);
            writer.WriteNumber(PropName_NumberOfItems, value.NumberOfItems);
            writer.WriteEndObject();
        }

        private static JsonParameterInfoValues[] PaginationDtoCtorParamInit() => new JsonParameterInfoValues[]
        {
            new JsonParameterInfoValues
            {
                Name = "totalNumberOfItemsAvailable",
                ParameterType = typeof(long),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new JsonParameterInfoValues
            {
                Name = "page",
                ParameterType = typeof(int),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new JsonParameterInfoValues
            {
                Name = "numberOfItems",
                ParameterType = typeof(int),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
        };

        public JsonTypeInfo<global::Gallerel.Contracts.Agent.ApiCollection.TemplateDto> TemplateDto
        {
            get => _TemplateDto ??= (JsonTypeInfo<global::Gallerel.Contracts.Agent.ApiCollection.TemplateDto>)Options.GetTypeInfo(typeof(global::Gallerel.Contracts.Agent.ApiCollection.TemplateDto));
        }

        private JsonTypeInfo<global::Gallerel.Contracts.Agent.ApiCollection.TemplateDto> Create_TemplateDto(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Gallerel.Contracts.Agent.ApiCollection.TemplateDto>(options, out JsonTypeInfo<global::Gallerel.Contracts.Agent.ApiCollection.TemplateDto>? jsonTypeInfo))
            {
                JsonObjectInfoValues<global::Gallerel.Contracts.Agent.ApiCollection.TemplateDto> objectInfo = new JsonObjectInfoValues<global::Gallerel.Contracts.Agent.ApiCollection.TemplateDto>
                {
                    ObjectCreator = static () => new global::Gallerel.Contracts.Agent.ApiCollection.TemplateDto(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => TemplateDtoPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Gallerel.Contracts.Agent.ApiCollection.TemplateDto).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = TemplateDtoSerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static JsonPropertyInfo[] TemplateDtoPropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[1];

            JsonPropertyInfoValues<global::System.Collections.Generic.List<object>?> info51 = new JsonPropertyInfoValues<global::System.Collections.Generic.List<object>?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Contracts.Agent.ApiCollection.TemplateDto),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Contracts.Agent.ApiCollection.TemplateDto)obj).data,
                Setter = static (obj, value) => ((global::Gallerel.Contracts.Agent.ApiCollection.TemplateDto)obj).data = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "data",
                JsonPropertyName = "data",
                AttributeProviderFactory = static () => typeof(global::Gallerel.Contracts.Agent.ApiCollection.TemplateDto).GetProperty("data", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.List<object>), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info51);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            return properties;
        }

        private void TemplateDtoSerializeHandler(Utf8JsonWriter writer, global::Gallerel.Contracts.Agent.ApiCollection.TemplateDto? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WritePropertyName(PropName_data);
            JsonSerializer.Serialize(writer, value.data, ListObject);
            writer.WriteEndObject();
        }
        public JsonTypeInfo<global::Gallerel.Contracts.Agent.AutoFields.RemoteConfigurationDto> RemoteConfigurationDto
        {
            get => _RemoteConfigurationDto ??= (JsonTypeInfo<global::Gallerel.Contracts.Agent.AutoFields.RemoteConfigurationDto>)Options.GetTypeInfo(typeof(global::Gallerel.Contracts.Agent.AutoFields.RemoteConfigurationDto));
        }

        private JsonTypeInfo<global::Gallerel.Contracts.Agent.AutoFields.RemoteConfigurationDto> Create_RemoteConfigurationDto(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Gallerel.Contracts.Agent.AutoFields.RemoteConfigurationDto>(options, out JsonTypeInfo<global::Gallerel.Contracts.Agent.AutoFields.RemoteConfigurationDto>? jsonTypeInfo))
            {
                JsonObjectInfoValues<global::Gallerel.Contracts.Agent.AutoFields.RemoteConfigurationDto> objectInfo = new JsonObjectInfoValues<global::Gallerel.Contracts.Agent.AutoFields.RemoteConfigurationDto>
                {
                    ObjectCreator = static () => new global::Gallerel.Contracts.Agent.AutoFields.RemoteConfigurationDto(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => RemoteConfigurationDtoPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Gallerel.Contracts.Agent.AutoFields.RemoteConfigurationDto).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = RemoteConfigurationDtoSerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static JsonPropertyInfo[] RemoteConfigurationDtoPropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[2];

            JsonPropertyInfoValues<string> info11 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Contracts.Agent.AutoFields.RemoteConfigurationDto),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Contracts.Agent.AutoFields.RemoteConfigurationDto)obj).Schema,
                Setter = static (obj, value) => ((global::Gallerel.Contracts.Agent.AutoFields.RemoteConfigurationDto)obj).Schema = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Schema",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Gallerel.Contracts.Agent.AutoFields.RemoteConfigurationDto).GetProperty("Schema", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info11);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            JsonPropertyInfoValues<string> info12 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Contracts.Agent.AutoFields.RemoteConfigurationDto),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Contracts.Agent.AutoFields.RemoteConfigurationDto)obj).Settings,
                Setter = static (obj, value) => ((global::Gallerel.Contracts.Agent.AutoFields.RemoteConfigurationDto)obj).Settings = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Settings",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Gallerel.Contracts.Agent.AutoFields.RemoteConfigurationDto).GetProperty("Settings", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info12);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            return properties;
        }

        private void RemoteConfigurationDtoSerializeHandler(Utf8JsonWriter writer, global::Gallerel.Contracts.Agent.AutoFields.RemoteConfigurationDto? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString(PropName_Schema, value.Schema);
            writer.WriteString(PropName_Settings, value.Settings);
            writer.WriteEndObject();
        }
        public JsonTypeInfo<global::Gallerel.Contracts.Agent.Mustache.ActionDto> ActionDto
        {
            get => _ActionDto ??= (JsonTypeInfo<global::Gallerel.Contracts.Agent.Mustache.ActionDto>)Options.GetTypeInfo(typeof(global::Gallerel.Contracts.Agent.Mustache.ActionDto));
        }

        private JsonTypeInfo<global::Gallerel.Contracts.Agent.Mustache.ActionDto> Create_ActionDto(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Gallerel.Contracts.Agent.Mustache.ActionDto>(options, out JsonTypeInfo<global::Gallerel.Contracts.Agent.Mustache.ActionDto>? jsonTypeInfo))
            {
                JsonObjectInfoValues<global::Gallerel.Contracts.Agent.Mustache.ActionDto> objectInfo = new JsonObjectInfoValues<global::Gallerel.Contracts.Agent.Mustache.ActionDto>
                {
                    ObjectCreator = static () => new global::Gallerel.Contracts.Agent.Mustache.ActionDto(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => ActionDtoPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Gallerel.Contracts.Agent.Mustache.ActionDto).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = ActionDtoSerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
#pragma warning restore CS0618 // Ignore warnings calls to obsolete members, such as JsonSerializerOptions.IgnoreNullValues.
#pragma warning restore CS0219 // Ignore unused variables
#pragma warning restore IL2026 // Ignore RequiresUnreferencedCodeAttribute warnings
#pragma warning restore IL3050 // Ignore RequiresDynamicCodeAttribute warnings
#nullable disable
