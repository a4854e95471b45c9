/*
 * Builds System.Text.Json source-generated serialization contracts for four Azure API DTO types: a
 * workflow list response, a content request and its options, and a request type. The public
 * properties build each contract on first access, then keep it in a backing field. Each Create_
 * method checks the options for a converter registered at runtime. If it finds one, it wraps that
 * converter. Otherwise it builds object metadata from three parts: a parameterless creator, a
 * lazily run property initializer, and a fast-path serialize handler. The handlers write straight
 * to a Utf8JsonWriter using precomputed property names, and they nest by calling one another, as
 * Content calls the ContentOptions handler.
 */
#pragma warning disable CS8669
#nullable enable annotations

namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
    using global::Gallerel.Libraries.Models.Generic.AutoFields;
    using global::Gallerel.Libraries.Models.Generic.File;
    using global::Gallerel.Libraries.Models.Generic.Mustache.Actions;
    using global::Gallerel.Libraries.Models.Generic.Api.Collection_Json;
    using global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi;
    using global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection;
    using global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub;
    using global::Gallerel.Agent.AzureLogicApps.Models.Settings;
    using global::Gallerel.Agent.AzureLogicApps.Models.ViewModels;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.ComponentModel;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;
    
    public partial class JsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// Builds the contract for AzureApiStandardWorkflowResponse from the given options. The
        /// caller chooses whether to freeze the result; the public contract properties in this
        /// class pass makeReadOnly true.
        /// </summary>
        private JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiStandardWorkflowResponse> Create_AzureApiStandardWorkflowResponse(JsonSerializerOptions options, bool makeReadOnly)
        {
            JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiStandardWorkflowResponse> objectInfo;
            JsonConverter? customConverter;
            // The Count check short-circuits, so the converter lookup only runs when the options
            // hold converters. If a converter for this exact type is found, it takes over
            // completely: the property initializer and serialize handler below are never attached.
            if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiStandardWorkflowResponse))) != null)
            {
                // Value info treats the type as opaque and leaves all reading and writing to the
                // custom converter, so no property metadata exists on this path.
                objectInfo = JsonMetadataServices.CreateValueInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiStandardWorkflowResponse>(options, customConverter);
            }
            else
            {
                JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiStandardWorkflowResponse> objectInfoValues = new JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiStandardWorkflowResponse>
                {
                    // Deserialization needs a public parameterless constructor. With no
                    // parameterized creator, the object is created empty first, then filled
                    // through the property setters.
                    ObjectCreator = static () => new global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiStandardWorkflowResponse(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => AzureApiStandardWorkflowResponsePropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = default,
                    SerializeHandler = AzureApiStandardWorkflowResponseSerializeHandler,
                };

                // Joins the options with the creator, initializer and handler into one object
                // contract, still open to changes until it is made read-only.
                objectInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfoValues);
            }

            // Freezing the contract makes any later change to it throw. That is why cached
            // instances are created with makeReadOnly true.
            if (makeReadOnly)
            {
                objectInfo.MakeReadOnly();
            }

            return objectInfo;
        }

        /// <summary>
        /// The array length must equal the number of entries filled below. A slot left null would
        /// break metadata setup.
        /// </summary>
        private static JsonPropertyInfo[] AzureApiStandardWorkflowResponsePropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[2];

            // Binds the C# property StandardWorkflows to the JSON key "value", so a payload shaped
            // like {"value":[...]} fills the list.
            JsonPropertyInfoValues<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto>> info0 = new JsonPropertyInfoValues<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiStandardWorkflowResponse),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiStandardWorkflowResponse)obj).StandardWorkflows,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiStandardWorkflowResponse)obj).StandardWorkflows = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "StandardWorkflows",
                JsonPropertyName = "value",
            };

            // Turns the description into live property metadata, applying settings from options
            // such as naming and ignore rules.
            properties[0] = JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto>>(options, info0);

            // NextLink is bound to the JSON key "nextLink". Because IgnoreCondition is null, the
            // options decide whether a null value is skipped when metadata-driven serialization
            // runs.
            JsonPropertyInfoValues<string> info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiStandardWorkflowResponse),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiStandardWorkflowResponse)obj).NextLink,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiStandardWorkflowResponse)obj).NextLink = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "NextLink",
                JsonPropertyName = "nextLink",
            };

            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);

            return properties;
        }

        /// <summary>
        /// The fast-path writer for the workflow response. A null instance becomes a bare JSON null
        /// instead of an object.
        /// </summary>
        private void AzureApiStandardWorkflowResponseSerializeHandler(Utf8JsonWriter writer, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiStandardWorkflowResponse? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // Keys are written in a fixed order, list first and link second, no matter what order
            // they had in any input.
            writer.WriteStartObject();

            // Only the key is written here. The list value, including a null list, is handled by
            // the list handler, which must write exactly one JSON value to keep the writer's state
            // valid.
            writer.WritePropertyName(PropName_value);
            ListStandardWorkFlowDtoSerializeHandler(writer, value.StandardWorkflows);
            // WriteString writes JSON null for a null string. So a response with no next link
            // still produces the key with a null value; the key is not left out.
            writer.WriteString(PropName_nextLink, value.NextLink);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ContentOptions> ContentOptions
        {
            // ??= builds the contract on first read and returns the cached instance after that. It
            // is built from the context's own Options and frozen.
            get => _ContentOptions ??= Create_ContentOptions(Options, makeReadOnly: true);
        }

        /// <summary>
        /// Follows the same pattern as the workflow response: a runtime converter for
        /// ContentOptions wins, and otherwise the generated metadata and handler are used.
        /// </summary>
        private JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ContentOptions> Create_ContentOptions(JsonSerializerOptions options, bool makeReadOnly)
        {
            JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ContentOptions> objectInfo;
            JsonConverter? customConverter;
            if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ContentOptions))) != null)
            {
                objectInfo = JsonMetadataServices.CreateValueInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ContentOptions>(options, customConverter);
            }
            else
            {
                JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ContentOptions> objectInfoValues = new JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ContentOptions>
                {
                    ObjectCreator = static () => new global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ContentOptions(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => ContentOptionsPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = default,
                    SerializeHandler = ContentOptionsSerializeHandler,
                };

                objectInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfoValues);
            }

            if (makeReadOnly)
            {
                objectInfo.MakeReadOnly();
            }

            return objectInfo;
        }

        /// <summary>
        /// Describes ContentOptions as two properties: an int top and a string dataset.
        /// </summary>
        private static JsonPropertyInfo[] ContentOptionsPropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[2];

            // top is a non-nullable int. A JSON payload that leaves it out leaves it at 0 after
            // deserialization, and NumberHandling null means the options' number handling applies.
            JsonPropertyInfoValues<int> info0 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ContentOptions),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ContentOptions)obj).top,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ContentOptions)obj).top = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "top",
                JsonPropertyName = "$top",
            };

            properties[0] = JsonMetadataServices.CreatePropertyInfo<int>(options, info0);

            JsonPropertyInfoValues<string> info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ContentOptions),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ContentOptions)obj).dataset,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ContentOptions)obj).dataset = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "dataset",
                JsonPropertyName = null,
            };

            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);

            return properties;
        }

        /// <summary>
        /// The fast path for ContentOptions. It is also called directly by ContentSerializeHandler
        /// for the nested options value, so null handling here covers a missing nested object as
        /// well.
        /// </summary>
        private void ContentOptionsSerializeHandler(Utf8JsonWriter writer, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ContentOptions? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // The key comes from a pre-encoded name field, which avoids escaping work on every
            // write. top is always written as a number; an unset value is written as 0.
            writer.WriteNumber(EncodedPropName_24746F70, value.top);
            // A null dataset is written as a JSON null value under its key.
            writer.WriteString(PropName_dataset, value.dataset);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Content> Content
        {
            get => _Content ??= Create_Content(Options, makeReadOnly: true);
        }

        /// <summary>
        /// Builds the Content contract in the same way. Its nested ContentOptions property is
        /// described by its own property metadata below.
        /// </summary>
        private JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Content> Create_Content(JsonSerializerOptions options, bool makeReadOnly)
        {
            JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Content> objectInfo;
            JsonConverter? customConverter;
            if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Content))) != null)
            {
                objectInfo = JsonMetadataServices.CreateValueInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Content>(options, customConverter);
            }
            else
            {
                JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Content> objectInfoValues = new JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Content>
                {
                    ObjectCreator = static () => new global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Content(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => ContentPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = default,
                    SerializeHandler = ContentSerializeHandler,
                };

                objectInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfoValues);
            }

            if (makeReadOnly)
            {
                objectInfo.MakeReadOnly();
            }

            return objectInfo;
        }

        /// <summary>
        /// Three properties are described here: a string list, a string and a nested ContentOptions
        /// object. The array size of 3 must match them.
        /// </summary>
        private static JsonPropertyInfo[] ContentPropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[3];

            // subscriptions keeps its C# name as the JSON key because no JsonPropertyName is
            // given.
            JsonPropertyInfoValues<global::System.Collections.Generic.List<string>> info0 = new JsonPropertyInfoValues<global::System.Collections.Generic.List<string>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Content),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Content)obj).subscriptions,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Content)obj).subscriptions = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "subscriptions",
                JsonPropertyName = null,
            };

            properties[0] = JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<string>>(options, info0);

            JsonPropertyInfoValues<string> info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Content),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Content)obj).query,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Content)obj).query = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "query",
                JsonPropertyName = null,
            };

            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);

            // The property type is ContentOptions. When this metadata path is used, the nested
            // object is read and written through the contract the options resolve for that type.
            JsonPropertyInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ContentOptions> info2 = new JsonPropertyInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ContentOptions>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Content),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Content)obj).options,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Content)obj).options = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "options",
                JsonPropertyName = null,
            };

            // Fills the last slot. After this, every index from 0 to 2 holds metadata.
            properties[2] = JsonMetadataServices.CreatePropertyInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ContentOptions>(options, info2);

            return properties;
        }

        /// <summary>
        /// Writes Content as an object with keys in a fixed order: subscriptions, query, then
        /// options.
        /// </summary>
        private void ContentSerializeHandler(Utf8JsonWriter writer, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Content? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // The list value is handed to the string-list handler, which writes the array or a
            // null in place of it.
            writer.WritePropertyName(PropName_subscriptions);
            ListStringSerializeHandler(writer, value.subscriptions);

            // A null query is written as JSON null under its key rather than being left out.
            writer.WriteString(PropName_query, value.query);

            // With options null, the nested handler writes null, so the output looks like
            // {"subscriptions":[...],"query":"q","options":null}. With top 5 and no dataset, the
            // options value becomes a nested object holding 5 and a null dataset.
            writer.WritePropertyName(PropName_options);
            ContentOptionsSerializeHandler(writer, value.options);

            // Closes the object opened at the start. Every WriteStartObject in these handlers is
            // matched by exactly one WriteEndObject.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request> Request
        {
            // Caches the Request contract on first access, built from the context's Options and
            // frozen, like the other public contract properties.
            get => _Request ??= Create_Request(Options, makeReadOnly: true);
        }

        /// <summary>
        /// Uses the same converter check, creator, lazy property initializer and fast-path handler
        /// pattern as the other Create_ methods, here for Request.
        /// </summary>
        private JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request> Create_Request(JsonSerializerOptions options, bool makeReadOnly)
        {
            JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request> objectInfo;
            JsonConverter? customConverter;
            // A converter registered for Request in the options replaces the generated metadata.
            // In that case RequestPropInit and RequestSerializeHandler are not attached.
            if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request))) != null)
            {
                objectInfo = JsonMetadataServices.CreateValueInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request>(options, customConverter);
            }
            else
            {
                JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request> objectInfoValues = new JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request>
                {
                    // Request also needs a public parameterless constructor. Its properties are
                    // set one by one after construction during deserialization.
                    ObjectCreator = static () => new global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => RequestPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = default,
                    SerializeHandler = RequestSerializeHandler,
                };

                objectInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfoValues);
            }

            // The public Request property passes true, so the contract it returns cannot be
            // changed after creation.
            if (makeReadOnly)
            {
                objectInfo.MakeReadOnly();
            }

            return objectInfo;
        }
    }
}
