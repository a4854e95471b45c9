/*
 * Supplies System.Text.Json metadata and direct writers for Request, List<Request>,
 * AzureApiBatchRequest and AppSettingsDTO as part of the JsonContext partial class. Each public
 * type-info property builds its JsonTypeInfo on first access, stores it in a backing field and
 * freezes it with MakeReadOnly. Each builder first asks the options for a runtime custom
 * converter, and uses it in place of the property and collection metadata when one is registered.
 * Writing nests: the batch writer emits the requests array through the list writer, which emits
 * each element through the Request writer, which hands the content value to
 * ContentSerializeHandler.
 */
#nullable disable annotations

namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
    public partial class JsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
        /// <summary>
        /// Builds the property metadata for Request in the fixed order content, httpMethod, name,
        /// url. It is static and depends only on the options passed in, so repeated calls give
        /// equivalent arrays.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] RequestPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The array length of 4 must equal the number of slots filled below; adding a property
            // means growing it and adding another slot.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[4];

            // content is typed as Content, so its metadata is resolved through the options rather
            // than being a plain string like the other three.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Content>()
            {
                // Getter and Setter cast the boxed object straight to Request, so they work only
                // on Request instances. Converter null leaves the converter choice to the options.
                // JsonPropertyName null means no attribute rename, so the JSON name comes from
                // "content" and any naming policy set on the options.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request),
                Converter = null,
                Getter = static obj => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request)obj).content,
                Setter = static (obj, value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request)obj).content = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "content",
                JsonPropertyName = null
            };
            // Combines the declared values with the options to produce the runtime
            // JsonPropertyInfo stored in slot 0.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Content>(options, info0);

            // httpMethod is a plain string property with the same flags as content. Only its
            // accessors and its name differ.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request),
                Converter = null,
                Getter = static obj => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request)obj).httpMethod,
                Setter = static (obj, value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request)obj).httpMethod = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "httpMethod",
                JsonPropertyName = null
            };
            // Slot 1 keeps the same order as the writer below, where httpMethod follows content.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);

            // name follows the same string pattern and goes in slot 2.
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request),
                Converter = null,
                Getter = static obj => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request)obj).name,
                Setter = static (obj, value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request)obj).name = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "name",
                JsonPropertyName = null
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info2);

            // url follows the same string pattern and goes in the last slot, index 3.
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request),
                Converter = null,
                Getter = static obj => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request)obj).url,
                Setter = static (obj, value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request)obj).url = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "url",
                JsonPropertyName = null
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info3);

            return properties;
        }

        /// <summary>
        /// Writes a Request straight to the writer without looking at the property metadata. The
        /// property names come from the PropName_ fields, so they must stay in step with the names
        /// declared in RequestPropInit. A null Request becomes the JSON literal null.
        /// </summary>
        private void RequestSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                // Returning here keeps the writer from opening an object for a null reference.
                return;
            }

            // Every WriteStartObject needs a matching WriteEndObject; if they don't match, the
            // writer throws or emits JSON that can't be parsed.
            writer.WriteStartObject();

            // The name is written on its own because ContentSerializeHandler writes only the
            // value, for example {"content": {...}, ...}.
            writer.WritePropertyName(PropName_content);
            ContentSerializeHandler(writer, value.content);
            // WriteString writes a JSON null for a null string, so a Request with no url yields
            // "url": null rather than leaving the key out.
            writer.WriteString(PropName_httpMethod, value.httpMethod);
            writer.WriteString(PropName_name, value.name);
            writer.WriteString(PropName_url, value.url);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Lazily caches the list metadata. There is no lock, so two threads arriving together may
        /// each build one, and the field keeps whichever assignment lands last.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request>> ListRequest
        {
            get => _ListRequest ?? (_ListRequest = Create_ListRequest(Options, makeReadOnly: true));
        }

        /// <summary>
        /// Returns metadata for List&lt;Request&gt;, either wrapping a user converter or describing
        /// the list as a collection of Request.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request>> Create_ListRequest(global::System.Text.Json.JsonSerializerOptions options, bool makeReadOnly)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request>> objectInfo;

            // The converter lookup runs only when the options hold at least one converter, which
            // avoids the search in the common case of none.
            var customConverter = options.Converters.Count > 0 ? GetRuntimeProvidedCustomConverter(options, typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request>)) : null;
            if (customConverter is not null)
            {
                // With a custom converter the list is treated as an opaque value, so
                // ListRequestSerializeHandler and the element metadata are not used.
                objectInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request>>(options, customConverter);
            }
            else
            {
                // The collection metadata supplies a creator for an empty list that is filled
                // during reading, Strict number handling, and the direct writer below.
                var collectionInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request>>()
                {
                    ObjectCreator = static () => new System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request>(),
                    NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.Strict,
                    SerializeHandler = ListRequestSerializeHandler
                };
                objectInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request>, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request>(options, collectionInfo);
            }

            // The public getter always passes true. Once frozen, the metadata rejects further
            // changes, which matters because the cached instance is shared.
            if (makeReadOnly)
            {
                objectInfo.MakeReadOnly();
            }

            return objectInfo;
        }

        /// <summary>
        /// Writes a list as a JSON array, delegating each element to RequestSerializeHandler. A
        /// null list becomes null, an empty list becomes [], and two items give [{...},{...}], with
        /// any null element written as null.
        /// </summary>
        private void ListRequestSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            // Indexing by Count walks the list in order without creating an enumerator.
            for (int i = 0; i < value.Count; i++)
            {
                RequestSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Same lazy, cached and frozen pattern as ListRequest, here for the batch wrapper type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiBatchRequest> AzureApiBatchRequest
        {
            get => _AzureApiBatchRequest ?? (_AzureApiBatchRequest = Create_AzureApiBatchRequest(Options, makeReadOnly: true));
        }

        /// <summary>
        /// Builds object metadata for AzureApiBatchRequest unless a runtime converter replaces it.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiBatchRequest> Create_AzureApiBatchRequest(global::System.Text.Json.JsonSerializerOptions options, bool makeReadOnly)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiBatchRequest> objectInfo;

            // Same rule as for the list: only a non-empty converter collection triggers the
            // lookup.
            var customConverter = options.Converters.Count > 0 ? GetRuntimeProvidedCustomConverter(options, typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiBatchRequest)) : null;
            if (customConverter is not null)
            {
                objectInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiBatchRequest>(options, customConverter);
            }
            else
            {
                // The type is built through its parameterless constructor, so no
                // constructor-parameter metadata is given. The property initializer ignores its
                // argument and captures options from this call.
                var objectInfoValues = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiBatchRequest>()
                {
                    ObjectCreator = () => new global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiBatchRequest(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => AzureApiBatchRequestPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.Strict,
                    SerializeHandler = AzureApiBatchRequestSerializeHandler
                };

                // CreateObjectInfo joins the creator, the property initializer and the direct
                // writer into one JsonTypeInfo for the batch type.
                objectInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiBatchRequest>(options, objectInfoValues);
            }

            // The same freezing applies here as for the list metadata, since the result is cached
            // on the context.
            if (makeReadOnly)
            {
                objectInfo.MakeReadOnly();
            }

            return objectInfo;
        }

        /// <summary>
        /// Describes the single requests property, whose type List&lt;Request&gt; ties this
        /// metadata to the list metadata built by ListRequest.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] AzureApiBatchRequestPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // One slot, matching the single property filled below.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[1];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request>>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiBatchRequest),
                Converter = null,
                Getter = static obj => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiBatchRequest)obj).requests,
                Setter = static (obj, value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiBatchRequest)obj).requests = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "requests",
                JsonPropertyName = null
            };
            // The element type List<Request> means reading the requests value goes through the
            // list metadata of the options.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request>>(options, info0);

            return properties;
        }

        /// <summary>
        /// Writes {"requests": [...]} through the list writer. A null batch becomes null, and a
        /// batch whose requests list is null becomes {"requests":null}, because the list writer
        /// emits null for it.
        /// </summary>
        private void AzureApiBatchRequestSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiBatchRequest value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // The property name must come before the nested value, because
            // ListRequestSerializeHandler writes only the array or null.
            writer.WritePropertyName(PropName_requests);
            ListRequestSerializeHandler(writer, value.requests);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Lazily builds, caches and freezes the AppSettingsDTO metadata, following the same
        /// pattern as the other properties.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AppSettingsDTO> AppSettingsDTO
        {
            get => _AppSettingsDTO ?? (_AppSettingsDTO = Create_AppSettingsDTO(Options, makeReadOnly: true));
        }

        /// <summary>
        /// Builds AppSettingsDTO metadata, preferring a runtime custom converter when the options
        /// register one for this type.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AppSettingsDTO> Create_AppSettingsDTO(global::System.Text.Json.JsonSerializerOptions options, bool makeReadOnly)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AppSettingsDTO> objectInfo;

            // The lookup is skipped entirely when no converters are registered on the options.
            var customConverter = options.Converters.Count > 0 ? GetRuntimeProvidedCustomConverter(options, typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AppSettingsDTO)) : null;
            if (customConverter is not null)
            {
                objectInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AppSettingsDTO>(options, customConverter);
            }
            else
            {
                // Relies on AppSettingsDTOPropInit for members and AppSettingsDTOSerializeHandler
                // for direct writing, with a parameterless constructor and Strict number handling.
                var objectInfoValues = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AppSettingsDTO>()
                {
                    ObjectCreator = () => new global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AppSettingsDTO(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => AppSettingsDTOPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.Strict,
                    SerializeHandler = AppSettingsDTOSerializeHandler
                };

                objectInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AppSettingsDTO>(options, objectInfoValues);
            }

            // This freezes the metadata the same way as the other builders, so the cached instance
            // rejects later edits.
            if (makeReadOnly)
            {
                objectInfo.MakeReadOnly();
            }

            return objectInfo;
        }
    }
}
