/*
 * Supplies System.Text.Json metadata and write paths for the Azure API DTOs Metric, Log and
 * Properties, and for the Metric and Log lists. Each public JsonTypeInfo property builds its
 * metadata on first read from the context's Options and caches it in a backing field, so later
 * reads return that same instance. Each Create_ method first asks
 * GetRuntimeProvidedCustomConverter whether the options carry a converter for the type. If one is
 * found, that converter alone handles the type; otherwise object or list metadata is assembled
 * from the PropInit arrays and the serialize handlers here. Metric values are written by handlers
 * that nest into RetentionPolicySerializeHandler, while Log list elements go back through
 * JsonSerializer with the cached Log metadata.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

using Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi;

namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization;


public partial class JsonContext : JsonSerializerContext {

    #region DTO Serializers
    /// <summary>
    /// Builds the Metric property descriptors in the order Category, Enabled, RetentionPolicy. The
    /// getters and setters cast the boxed object to Metric, so they must only be handed Metric
    /// instances. Each C# name maps to a camel-case JSON key; for example, RetentionPolicy reads
    /// and writes "retentionPolicy".
    /// </summary>
    private static JsonPropertyInfo[] MetricPropInit(JsonSerializerOptions options) {
        // The array size must match the number of descriptors filled below, so adding a Metric
        // property means raising this count and filling another slot.
        var properties = new JsonPropertyInfo[3];

        var info0 =
            new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Metric),
                Converter = null,
                Getter = static (object obj) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Metric)obj).Category,
                Setter = static (object obj, string value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Metric)obj).Category = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Category",
                JsonPropertyName = "category"
            };
        // CreatePropertyInfo returns a new JsonPropertyInfo tied to the options passed in, so the
        // descriptor values alone are not reused across options instances.
        var property0 = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
        properties[0] = property0;

        var info1 =
            new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Metric),
                Converter = null,
                Getter = static (object obj) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Metric)obj).Enabled,
                Setter = static (object obj, bool value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Metric)obj).Enabled = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Enabled",
                JsonPropertyName = "enabled"
            };
        var property1 = JsonMetadataServices.CreatePropertyInfo<bool>(options, info1);
        properties[1] = property1;

        // With Converter left null, the serializer resolves how to handle the nested
        // RetentionPolicy from the options rather than from anything fixed here.
        var info2 =
            new JsonPropertyInfoValues<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.RetentionPolicy>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Metric),
                Converter = null,
                Getter = static (object obj) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Metric)obj).RetentionPolicy,
                Setter = static (object obj, Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.RetentionPolicy value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Metric)obj).RetentionPolicy = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "RetentionPolicy",
                JsonPropertyName = "retentionPolicy"
            };
        var property2 = JsonMetadataServices.CreatePropertyInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.RetentionPolicy>(options, info2);
        properties[2] = property2;

        return properties;
    }

    /// <summary>
    /// Writes one Metric directly with Utf8JsonWriter instead of going through the property
    /// metadata above, and writes a null Metric as the JSON literal null. The output keeps the
    /// order category, enabled, retentionPolicy, as in
    /// {"category":"x","enabled":true,"retentionPolicy":...}.
    /// </summary>
    private void MetricSerializeHandler(Utf8JsonWriter writer, Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Metric? value) {
        if (value == null) {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();

        // WriteString writes a JSON null when Category is null, so the category key is present
        // even without a value.
        writer.WriteString(PropName_category, value.Category);
        writer.WriteBoolean(PropName_enabled, value.Enabled);
        // The key is written here and the nested handler is called right after for its value, the
        // same way this handler itself writes only a value for its caller.
        writer.WritePropertyName(PropName_retentionPolicy);
        this.RetentionPolicySerializeHandler(writer, value.RetentionPolicy);
        writer.WriteEndObject();
    }

    /// <summary>
    /// The first read builds the metadata from Options and stores it in _ListMetric. Because true
    /// is passed for makeReadOnly, later reads return the cached, frozen instance.
    /// </summary>
    public JsonTypeInfo<List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Metric>> ListMetric => _ListMetric ??= Create_ListMetric(Options, true);

    /// <summary>
    /// Returns converter-backed value metadata when the options supply a custom converter for
    /// List&lt;Metric&gt;, and otherwise list metadata whose SerializeHandler is
    /// ListMetricSerializeHandler. With makeReadOnly false, the caller can still adjust the result
    /// before use.
    /// </summary>
    private JsonTypeInfo<List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Metric>> Create_ListMetric(JsonSerializerOptions options, bool makeReadOnly) {
        JsonTypeInfo<List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Metric>>? info = null;

        JsonConverter? customConverter;
        // The Count check skips the converter lookup when no converters are registered. The
        // assignment inside the condition keeps the found converter for the next line.
        if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Metric>))) != null) {
            // With a custom converter, the list creator and handler below are not used at all.
            info = JsonMetadataServices.CreateValueInfo<List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Metric>>(options, customConverter);
        } else {
            // ObjectCreator gives deserialization an empty list to fill. Strict number handling
            // means numbers must appear as JSON numbers, not as quoted strings.
            var collectionInfo = new JsonCollectionInfoValues<List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Metric>>
            {
                ObjectCreator = static () => new List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Metric>(),
                NumberHandling = JsonNumberHandling.Strict,
                SerializeHandler = this.ListMetricSerializeHandler
            };

            // The second type argument names Metric as the element type, so element metadata can
            // be resolved through the options when a list is read.
            info = JsonMetadataServices.CreateListInfo<List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Metric>, Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Metric>(options, collectionInfo);
        }

        if (makeReadOnly) {
            // After MakeReadOnly the metadata can no longer be changed, which lets the cached
            // instance be shared by every later serializer call.
            info.MakeReadOnly();
        }
        return info;
    }

    /// <summary>
    /// Writes the list as a JSON array, calling MetricSerializeHandler for each element in index
    /// order. A null list becomes null and an empty list becomes []. For two Metrics with the
    /// second one null, the output is [{...},null], because the element handler writes null for it.
    /// </summary>
    private void ListMetricSerializeHandler(Utf8JsonWriter writer, List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Metric>? value) {
        if (value == null) {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartArray();
        for (var i = 0; i < value.Count; i++) {
            this.MetricSerializeHandler(writer, value[i]);
        }

        writer.WriteEndArray();
    }

    /// <summary>
    /// Uses the same lazy cache as ListMetric, stored in _Log. ListLogSerializeHandler reads this
    /// property, so its first use there also builds the metadata.
    /// </summary>
    public JsonTypeInfo<Log> Log => _Log ??= Create_Log(Options, true);

    /// <summary>
    /// Unlike the Metric list, no SerializeHandler is set here, so Log objects are written and read
    /// through the property metadata from LogPropInit.
    /// </summary>
    private JsonTypeInfo<Log> Create_Log(JsonSerializerOptions options, bool makeReadOnly) {
        JsonTypeInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log>? info = null;

        JsonConverter? customConverter;
        if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log))) != null) {
            info = JsonMetadataServices.CreateValueInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log>(options, customConverter);
        } else {
            // The initializer lambda ignores its argument and captures options, so the properties
            // are built against the same options as the type info. The lambda runs when the
            // serializer asks for the properties, not during this call.
            var objectInfo = new JsonObjectInfoValues<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log>
            {
                ObjectCreator = static () => new Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log(),
                PropertyMetadataInitializer = _ => LogPropInit(options),
                NumberHandling = JsonNumberHandling.Strict
            };

            info = JsonMetadataServices.CreateObjectInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log>(options, objectInfo);
        }

        if (makeReadOnly) {
            info.MakeReadOnly();
        }
        return info;
    }

    /// <summary>
    /// Builds four descriptors for Log: Category, CategoryGroup, Enabled and RetentionPolicy. They
    /// map to the same camel-case keys as Metric, plus "categoryGroup".
    /// </summary>
    private static JsonPropertyInfo[] LogPropInit(JsonSerializerOptions options) {
        var properties = new JsonPropertyInfo[4];

        var info0 =
            new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log),
                Converter = null,
                Getter = static (object obj) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log)obj).Category,
                Setter = static (object obj, string value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log)obj).Category = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Category",
                JsonPropertyName = "category"
            };
        var property0 = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
        properties[0] = property0;

        // CategoryGroup is typed object, so on reading its value is deserialized as object, which
        // System.Text.Json by default gives as a JsonElement. On writing, the runtime type of the
        // stored value decides the output. The null-forgiving operator in the setter only silences
        // the compiler, so a JSON null is stored as null.
        var info1 =
            new JsonPropertyInfoValues<object>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log),
                Converter = null,
                Getter = static (object obj) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log)obj).CategoryGroup,
                Setter = static (object obj, object value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log)obj).CategoryGroup = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CategoryGroup",
                JsonPropertyName = "categoryGroup"
            };
        var property1 = JsonMetadataServices.CreatePropertyInfo<object>(options, info1);
        properties[1] = property1;

        var info2 =
            new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log),
                Converter = null,
                Getter = static (object obj) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log)obj).Enabled,
                Setter = static (object obj, bool value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log)obj).Enabled = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Enabled",
                JsonPropertyName = "enabled"
            };
        var property2 = JsonMetadataServices.CreatePropertyInfo<bool>(options, info2);
        properties[2] = property2;

        var info3 =
            new JsonPropertyInfoValues<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.RetentionPolicy>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log),
                Converter = null,
                Getter = static (object obj) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log)obj).RetentionPolicy,
                Setter = static (object obj, Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.RetentionPolicy value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log)obj).RetentionPolicy = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "RetentionPolicy",
                JsonPropertyName = "retentionPolicy"
            };
        var property3 = JsonMetadataServices.CreatePropertyInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.RetentionPolicy>(options, info3);
        properties[3] = property3;

        return properties;
    }

    /// <summary>
    /// Lazily cached in _ListLog, and built with the same converter-or-list choice as ListMetric.
    /// </summary>
    public JsonTypeInfo<List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log>> ListLog => _ListLog ??= Create_ListLog(Options, true);

    private JsonTypeInfo<List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log>> Create_ListLog(JsonSerializerOptions options, bool makeReadOnly) {
        JsonTypeInfo<List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log>>? info = null;

        JsonConverter? customConverter;
        if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log>))) != null) {
            info = JsonMetadataServices.CreateValueInfo<List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log>>(options, customConverter);
        } else {
            // SerializeHandler points at ListLogSerializeHandler, whose elements go through the
            // Log metadata rather than a direct per-element handler.
            var collectionInfo = new JsonCollectionInfoValues<List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log>>
            {
                ObjectCreator = static () => new List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log>(),
                NumberHandling = JsonNumberHandling.Strict,
                SerializeHandler = this.ListLogSerializeHandler
            };

            info = JsonMetadataServices.CreateListInfo<List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log>, Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log>(options, collectionInfo);
        }

        if (makeReadOnly) {
            info.MakeReadOnly();
        }
        return info;
    }

    /// <summary>
    /// A null list becomes JSON null. Otherwise every element is written inside one array, so an
    /// empty list yields [].
    /// </summary>
    private void ListLogSerializeHandler(Utf8JsonWriter writer, List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log>? value) {
        if (value == null) {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartArray();
        for (var i = 0; i < value.Count; i++) {
            // Elements go through JsonSerializer with this context's Log metadata, so they use
            // this instance's Options. The Metric list instead
            // calls MetricSerializeHandler directly. A null element is written as a JSON null.
            JsonSerializer.Serialize(writer, value[i], this.Log);
        }

        writer.WriteEndArray();
    }

    /// <summary>
    /// Lazily cached in _Properties with the same pattern; PropertiesPropInit supplies the property
    /// list.
    /// </summary>
    public JsonTypeInfo<Properties> Properties => _Properties ??= Create_Properties(Options, true);

    /// <summary>
    /// Produces either converter-backed value metadata or object metadata with a parameterless
    /// creator and strict number handling. No SerializeHandler is given, so writing goes through
    /// the property metadata.
    /// </summary>
    private JsonTypeInfo<Properties> Create_Properties(JsonSerializerOptions options, bool makeReadOnly) {
        JsonTypeInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Properties>? info = null;

        JsonConverter? customConverter;
        if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Properties))) != null) {
            info = JsonMetadataServices.CreateValueInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Properties>(options, customConverter);
        } else {
            var objectInfo = new JsonObjectInfoValues<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Properties>
            {
                ObjectCreator = static () => new Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Properties(),
                PropertyMetadataInitializer = _ => PropertiesPropInit(options),
                NumberHandling = JsonNumberHandling.Strict
            };

            // CreateObjectInfo registers the creator and initializer against these options. When
            // reached through the public Properties getter, makeReadOnly is true, so the result is
            // frozen below.
            info = JsonMetadataServices.CreateObjectInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Properties>(options, objectInfo);
        }

        if (makeReadOnly) {
            info.MakeReadOnly();
        }
        return info;
    }
    #endregion DTO Serializers
}
