#pragma warning disable
namespace Gallerel.Agent.AzureLogicApps.Extensions.JSON_Serialization_Deserialization
{
    using global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
    using global::Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;
    using global::Gallerel.Agent.AzureLogicApps.Models.Settings;
    using global::Gallerel.Agent.AzureLogicApps.Models.ViewModels;
    using global::Gallerel.Contracts.Agent.ApiCollection;
    using global::Gallerel.Contracts.Agent.AutoFields;
    using global::Gallerel.Contracts.Agent.Mustache;
    using global::Gallerel.Contracts.Agent.Source;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;
    
    public partial class JsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        
        #region RepetitionIndexDTO
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.RepetitionIndexDTO> Create_RepetitionIndexDTO(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.RepetitionIndexDTO>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.RepetitionIndexDTO> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.RepetitionIndexDTO>
                {
                    ObjectCreator = static () => new global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.RepetitionIndexDTO(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => RepetitionIndexDTOPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.RepetitionIndexDTO).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = RepetitionIndexDTOSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.RepetitionIndexDTO>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] RepetitionIndexDTOPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.RepetitionIndexDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.RepetitionIndexDTO)obj).ItemIndex,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.RepetitionIndexDTO)obj).ItemIndex = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ItemIndex",
                JsonPropertyName = "itemIndex",
                AttributeProviderFactory = static () => typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.RepetitionIndexDTO).GetProperty("ItemIndex", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.RepetitionIndexDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.RepetitionIndexDTO)obj).ScopeName,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.RepetitionIndexDTO)obj).ScopeName = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ScopeName",
                JsonPropertyName = "scopeName",
                AttributeProviderFactory = static () => typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.RepetitionIndexDTO).GetProperty("ScopeName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
            return properties;
        }
        
        private void RepetitionIndexDTOSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.RepetitionIndexDTO? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            
            writer.WriteStartObject();
            writer.WriteNumber(PropName_itemIndex, value.ItemIndex);
            writer.WriteString(PropName_scopeName, value.ScopeName);
            writer.WriteEndObject();
        }
        #endregion
        
        #region Request
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request> Request
        {
            get => _Request ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request>)Options.GetTypeInfo(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request));
        }
        
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request> Create_Request(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request>
                {
                    ObjectCreator = static () => new global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => RequestPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = RequestSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] RequestPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[4];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Content>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request)obj).content,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request)obj).content = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "content",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request).GetProperty("content", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Content), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request)obj).httpMethod,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request)obj).httpMethod = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "httpMethod",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request).GetProperty("httpMethod", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request)obj).name,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request)obj).name = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "name",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request).GetProperty("name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request)obj).url,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request)obj).url = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "url",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request).GetProperty("url", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);
            properties[3].IsGetNullable = false;
            properties[3].IsSetNullable = false;
            return properties;
        }
        
        private void RequestSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            
            writer.WriteStartObject();
            writer.WritePropertyName(PropName_content);
            ContentSerializeHandler(writer, value.content);
            writer.WriteString(PropName_httpMethod, value.httpMethod);
            writer.WriteString(PropName_name, value.name);
            writer.WriteString(PropName_url, value.url);
            writer.WriteEndObject();
        }
        #endregion
        
        #region ResourceGroupDTO
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ResourceGroupDTO> ResourceGroupDTO
        {
            get => _ResourceGroupDTO ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ResourceGroupDTO>)Options.GetTypeInfo(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ResourceGroupDTO));
        }
        
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ResourceGroupDTO> Create_ResourceGroupDTO(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ResourceGroupDTO>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ResourceGroupDTO> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ResourceGroupDTO>
                {
                    ObjectCreator = static () => new global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ResourceGroupDTO(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => ResourceGroupDTOPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ResourceGroupDTO).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = ResourceGroupDTOSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ResourceGroupDTO>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        #endregion
    }
}
#pragma warning restore
