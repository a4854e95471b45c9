/*
 * Supplies System.Text.Json metadata for a list of batch responses, the object that wraps that
 * list, and an event hub resource, so these types can be read and written without reflection. Each
 * public property builds its JsonTypeInfo on first access through a Create_ method and caches it
 * in a backing field. Each Create_ method defers to a converter registered in the options for that
 * type; otherwise it describes how the type is constructed, its properties and a direct write
 * handler. The write handlers nest: the wrapper's handler writes its responses array through the
 * list handler, which writes each element with the BatchResponse metadata.
 */
#pragma warning disable CS8618

using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization;

public partial class JsonContext : JsonSerializerContext
{
    /// <summary>
    /// Built once and reused: the first get calls Create_ListBatchResponse with the context's
    /// options and stores the result, and later gets return the stored instance.
    /// </summary>
    public JsonTypeInfo<List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponse>> ListBatchResponse
    {
        get => _ListBatchResponse ??= Create_ListBatchResponse(Options, true);
    }

    private JsonTypeInfo<List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponse>> Create_ListBatchResponse(JsonSerializerOptions options, bool makeReadOnly)
    {
        JsonTypeInfo<List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponse>> t;
        JsonConverter customConverter;
        // A converter registered in the options for this exact list type overrides the built-in
        // list handling. Checking Count first skips the lookup when no converters are registered
        // at all.
        if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponse>))) != null)
        {
            // The resulting metadata treats the list as a value handled entirely by that
            // converter, so the collection info and the direct write handler below play no part.
            t = JsonMetadataServices.CreateValueInfo<List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponse>>(options, customConverter);
        }
        else
        {
            // Without a custom converter, reading starts from an empty list and adds the array
            // elements to it. Strict number handling accepts numbers only in JSON number form, not
            // as quoted strings.
            JsonCollectionInfoValues<List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponse>> collectionInfo = new JsonCollectionInfoValues<List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponse>>
            {
                ObjectCreator = () => new List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponse>(),
                NumberHandling = JsonNumberHandling.Strict,
                SerializeHandler = ListBatchResponseSerializeHandler
            };


            // Passing BatchResponse as the element type lets the serializer use element metadata
            // for each array entry.
            t = JsonMetadataServices.CreateListInfo<List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponse>, Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponse>(options, collectionInfo);
        }

        // Read-only metadata rejects later changes, so the cached instance cannot be modified once
        // it has been handed out.
        if (makeReadOnly)
        {
            t.MakeReadOnly();
        }

        return t;
    }

    /// <summary>
    /// Direct write path for the list: it writes the array tokens itself instead of going through a
    /// converter. A list of two responses produces [{...},{...}], an empty list produces [] and a
    /// null list produces the literal null.
    /// </summary>
    private void ListBatchResponseSerializeHandler(Utf8JsonWriter writer, List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponse>? value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartArray();
        foreach (var item in value)
        {
            // Each element is written with the BatchResponse metadata reached through Default, not
            // through this context instance.
            JsonSerializer.Serialize(writer, item, Default.BatchResponse);
        }
        writer.WriteEndArray();
    }

    /// <summary>
    /// Describes four BatchResponse members in this order: Name, HttpStatusCode, Headers and
    /// ContentLength. Each entry maps the C# property to a camel-case JSON name, so HttpStatusCode
    /// becomes httpStatusCode. Each entry also supplies static getter and setter lambdas that cast
    /// the untyped object to BatchResponse.
    /// </summary>
    private static JsonPropertyInfo[] BatchResponsePropInit(JsonSerializerOptions options)
    {
        // Headers is declared as object. On write, the serializer uses the runtime type of the
        // stored value. On read, it stores a JsonElement by default rather than any specific
        // header type.
        var properties = new JsonPropertyInfo[]
        {
            JsonMetadataServices.CreatePropertyInfo<string>(options, new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponse),
                Converter = null,
                Getter = static (obj) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponse)obj).Name,
                Setter = static (obj, value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponse)obj).Name = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = "name"
            }),
            JsonMetadataServices.CreatePropertyInfo<int>(options, new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponse),
                Converter = null,
                Getter = static (obj) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponse)obj).HttpStatusCode,
                Setter = static (obj, value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponse)obj).HttpStatusCode = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "HttpStatusCode",
                JsonPropertyName = "httpStatusCode"
            }),
            JsonMetadataServices.CreatePropertyInfo<object>(options, new JsonPropertyInfoValues<object>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponse),
                Converter = null,
                Getter = static (obj) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponse)obj).Headers,
                Setter = static (obj, value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponse)obj).Headers = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Headers",
                JsonPropertyName = "headers"
            }),
            JsonMetadataServices.CreatePropertyInfo<int>(options, new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponse),
                Converter = null,
                Getter = static (obj) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponse)obj).ContentLength,
                Setter = static (obj, value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponse)obj).ContentLength = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ContentLength",
                JsonPropertyName = "contentLength"
            }),
        };
        return properties;
    }

    /// <summary>
    /// Cached like ListBatchResponse: it is built on the first get with the context's options and
    /// locked read-only.
    /// </summary>
    public JsonTypeInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponsesList> BatchResponsesList
    {
        get => _BatchResponsesList ??= Create_BatchResponsesList(Options, true);
    }

    private JsonTypeInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponsesList> Create_BatchResponsesList(JsonSerializerOptions options, bool makeReadOnly)
    {
        JsonTypeInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponsesList> t;
        JsonConverter customConverter;
        // As with the list, a converter registered for BatchResponsesList replaces the object
        // metadata built below.
        if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponsesList))) != null)
        {
            t = JsonMetadataServices.CreateValueInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponsesList>(options, customConverter);
        }
        else
        {
            // Deserialization creates the object with its parameterless constructor and then
            // assigns properties through setters, because no parameterized constructor creator or
            // constructor parameters are supplied.
            var objectInfo = new JsonObjectInfoValues<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponsesList>()
            {
                ObjectCreator = static () => new Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponsesList(),
            ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => BatchResponsesListPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                NumberHandling = JsonNumberHandling.Strict,
                SerializeHandler = BatchResponsesListSerializeHandler
            };
            // The property initializer lambda captures options and calls
            // BatchResponsesListPropInit, so the property list is produced from the same options
            // the type metadata uses.
            t = JsonMetadataServices.CreateObjectInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponsesList>(options, objectInfo);
        }

        if (makeReadOnly)
        {
            t.MakeReadOnly();
        }

        return t;
    }
    /// <summary>
    /// Declares the single Responses member, typed as List&lt;BatchResponse&gt; and mapped to the
    /// JSON name responses.
    /// </summary>
    private static JsonPropertyInfo[] BatchResponsesListPropInit(JsonSerializerOptions options)
    {
        var properties = new JsonPropertyInfo[]
        {
            JsonMetadataServices.CreatePropertyInfo<List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponse>>(options, new JsonPropertyInfoValues<List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponse>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponsesList),
                Converter = null,
                Getter = static (obj) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponsesList)obj).Responses,
                Setter = static (obj, value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponsesList)obj).Responses = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Responses",
                JsonPropertyName = "responses"
            }),
        };
        return properties;
    }

    /// <summary>
    /// Direct write path for the wrapper: a null wrapper becomes null; otherwise it writes one
    /// object with a responses property. With Responses null the output is {"responses":null}, and
    /// with one item it is {"responses":[{...}]}.
    /// </summary>
    private void BatchResponsesListSerializeHandler(Utf8JsonWriter writer, Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponsesList? value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();

        writer.WritePropertyName(PropName_responses);
        // Calling the list handler directly, rather than JsonSerializer, keeps the nested array on
        // the same direct write path with no metadata lookup.
        ListBatchResponseSerializeHandler(writer, value.Responses);

        writer.WriteEndObject();
    }

    /// <summary>
    /// Cached like the other properties: the first get builds EventHubResource metadata with the
    /// context's options, and later gets reuse it.
    /// </summary>
    public JsonTypeInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource> EventHubResource
    {
        get => _EventHubResource ??= Create_EventHubResource(Options, true);
    }

    private JsonTypeInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource> Create_EventHubResource(JsonSerializerOptions options, bool makeReadOnly)
    {
        JsonTypeInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource> t;
        JsonConverter customConverter;
        // A converter registered for EventHubResource takes precedence; otherwise the object
        // metadata below is used.
        if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource))) != null)
        {
            t = JsonMetadataServices.CreateValueInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource>(options, customConverter);
        }
        else
        {
            // Same shape as BatchResponsesList: parameterless construction plus setters on read,
            // the property list from EventHubResourcePropInit, the direct write path in
            // EventHubResourceSerializeHandler, and Strict number handling.
            var objectInfo = new JsonObjectInfoValues<Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource>()
            {
                ObjectCreator = static () => new Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource(),
            ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => EventHubResourcePropInit(options),
                ConstructorParameterMetadataInitializer = null,
                NumberHandling = JsonNumberHandling.Strict,
                SerializeHandler = EventHubResourceSerializeHandler
            };
            t = JsonMetadataServices.CreateObjectInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource>(options, objectInfo);
        }

        // The property getter passes true here, so the cached metadata is made immutable before it
        // is returned.
        if (makeReadOnly)
        {
            t.MakeReadOnly();
        }

        return t;
    }
}
