/*
 * Supplies System.Text.Json metadata and fast-path writers for LogSettingsDto, MetricSettings, and
 * lists of each, as part of the JsonContext serializer context. Each property-init method
 * describes a type's properties: the JSON name, a static getter and setter, and no converter of
 * its own. Each Create_ method wraps those descriptions, or a list description, into a
 * JsonTypeInfo bound to the given options. The public JsonTypeInfo properties build that metadata
 * once, cache it in a backing field, and freeze it. The serialize handlers write objects and
 * arrays straight to a Utf8JsonWriter in a fixed property order, and list handlers call the
 * element handler for each item.
 */
namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
    using System.Collections.Generic;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;
    using Gallerel.Libraries.Models.Generic.AutoFields;
    using Gallerel.Libraries.Models.Generic.File;
    using Gallerel.Libraries.Models.Generic.Mustache.Actions;
    using Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi;
    using Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub;
    using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection;
    using Gallerel.Agent.AzureLogicApps.Models.Settings;
    using Gallerel.Agent.AzureLogicApps.Models.ViewModels;

    public partial class JsonContext : JsonSerializerContext
    {
        /// <summary>
        /// Builds LogSettingsDto's three property descriptions at indexes 0 to 2, mapping each CLR
        /// name to a camel-case JSON name such as Category to "category". The accessors are static
        /// lambdas that cast the boxed object to LogSettingsDto, so passing any other type throws
        /// InvalidCastException. Being static, the method captures no context state and only reads
        /// the options it is given.
        /// </summary>
        private static JsonPropertyInfo[] LogSettingsDtoPropInit(JsonSerializerOptions options)
        {
            // The array length must equal the number of entries filled below, or a trailing slot
            // stays null.
            var properties = new JsonPropertyInfo[3];

            var info0Values = new JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(LogSettingsDto),
                Converter = null,
                Getter = static obj => ((LogSettingsDto)obj).Category,
                Setter = static (obj, value) => ((LogSettingsDto)obj).Category = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Category",
                JsonPropertyName = "category"
            };

            // CreatePropertyInfo binds the description to these options, so options-level settings
            // such as naming and ignore rules are applied when the property is used.
            JsonPropertyInfo info0 = JsonMetadataServices.CreatePropertyInfo(options, info0Values);
            properties[0] = info0;

            var info1Values = new JsonPropertyInfoValues<bool>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(LogSettingsDto),
                Converter = null,
                Getter = static obj => ((LogSettingsDto)obj).Enabled,
                Setter = static (obj, value) => ((LogSettingsDto)obj).Enabled = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Enabled",
                JsonPropertyName = "enabled"
            };

            JsonPropertyInfo info1 = JsonMetadataServices.CreatePropertyInfo(options, info1Values);
            properties[1] = info1;

            // The nested property is typed as RetentionPolicyDto, so its own metadata is looked up
            // through the options when it is read or written.
            var info2Values = new JsonPropertyInfoValues<RetentionPolicyDto>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(LogSettingsDto),
                Converter = null,
                Getter = static obj => ((LogSettingsDto)obj).RetentionPolicy,
                Setter = static (obj, value) => ((LogSettingsDto)obj).RetentionPolicy = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "RetentionPolicy",
                JsonPropertyName = "retentionPolicy"
            };

            JsonPropertyInfo info2 = JsonMetadataServices.CreatePropertyInfo(options, info2Values);
            properties[2] = info2;

            return properties;
        }

        /// <summary>
        /// The writer emits category, enabled, then retentionPolicy in that fixed order without
        /// consulting property metadata. A null object becomes JSON null rather than an empty
        /// object. For example, Category "Audit" with Enabled true gives
        /// {"category":"Audit","enabled":true,"retentionPolicy":...}, and a null Category is
        /// written by WriteString as null.
        /// </summary>
        private void LogSettingsDtoSerializeHandler(Utf8JsonWriter writer, LogSettingsDto? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WriteString(PropName_category, value.Category);
            writer.WriteBoolean(PropName_enabled, value.Enabled);
            // After WritePropertyName the writer expects exactly one value, so the nested handler
            // must write something even when RetentionPolicy is null.
            writer.WritePropertyName(PropName_retentionPolicy);
            RetentionPolicyDtoSerializeHandler(writer, value.RetentionPolicy);

            writer.WriteEndObject();
        }

        /// <summary>
        /// The value is built on first access and reused after that. The ?? check and the
        /// assignment are not atomic, so two threads racing on first access can each build an
        /// instance, and whichever is stored last is kept.
        /// </summary>
        public JsonTypeInfo<List<LogSettingsDto>> ListLogSettingsDto
        {
            get => _ListLogSettingsDto ?? (_ListLogSettingsDto = Create_ListLogSettingsDto(Options, makeReadOnly: true));
        }

        private JsonTypeInfo<List<LogSettingsDto>> Create_ListLogSettingsDto(JsonSerializerOptions options, bool makeReadOnly)
        {
            JsonTypeInfo<List<LogSettingsDto>> info;
            // The Count check skips the converter lookup when no converters are registered. When a
            // runtime converter handles List<LogSettingsDto>, only value info is created and the
            // generated list handler is never used.
            if (options.Converters.Count > 0 && GetRuntimeProvidedCustomConverter(options, typeof(List<LogSettingsDto>)) is { } customConverter)
            {
                info = JsonMetadataServices.CreateValueInfo<List<LogSettingsDto>>(options, customConverter);
            }
            else
            {
                // ObjectCreator supplies an empty list that deserialization fills. Strict number
                // handling rejects numbers written as JSON strings.
                var objectInfo = new JsonCollectionInfoValues<List<LogSettingsDto>>()
                {
                    ObjectCreator = static () => new List<LogSettingsDto>(),
                    NumberHandling = JsonNumberHandling.Strict,
                    SerializeHandler = ListLogSettingsDtoSerializeHandler
                };

                // Passing LogSettingsDto as the element type lets the list's items be resolved
                // through the options' LogSettingsDto metadata.
                info = JsonMetadataServices.CreateListInfo<List<LogSettingsDto>, LogSettingsDto>(options, objectInfo);
            }

            // Freezing prevents later edits to cached metadata. Passing false leaves the info
            // editable so a caller can customize it before use.
            if (makeReadOnly)
            {
                info.MakeReadOnly();
            }

            return info;
        }

        /// <summary>
        /// A null list becomes null, an empty list becomes [], and a two-item list becomes
        /// [{...},{...}]. Each element goes through LogSettingsDtoSerializeHandler, so a null
        /// element is written as null inside the array.
        /// </summary>
        private void ListLogSettingsDtoSerializeHandler(Utf8JsonWriter writer, List<LogSettingsDto>? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            // The indexed loop reads the list by position instead of using an enumerator. Changing
            // the list during writing would not be caught here.
            for (int i = 0; i < value.Count; i++)
            {
                LogSettingsDtoSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Uses the same build-once, cache and freeze pattern as ListLogSettingsDto, including the
        /// same unsynchronized first access.
        /// </summary>
        public JsonTypeInfo<MetricSettings> MetricSettings
        {
            get => _MetricSettings ?? (_MetricSettings = Create_MetricSettings(Options, makeReadOnly: true));
        }

        private JsonTypeInfo<MetricSettings> Create_MetricSettings(JsonSerializerOptions options, bool makeReadOnly)
        {
            JsonTypeInfo<MetricSettings> info;
            // A runtime converter registered for MetricSettings takes priority over the generated
            // object metadata.
            if (options.Converters.Count > 0 && GetRuntimeProvidedCustomConverter(options, typeof(MetricSettings)) is { } customConverter)
            {
                info = JsonMetadataServices.CreateValueInfo<MetricSettings>(options, customConverter);
            }
            else
            {
                // Deserialization calls the parameterless constructor and then sets values through
                // the property setters, because no parameterized constructor creator is given. The
                // property initializer ignores its argument and captures options, so the property
                // list is only built when the library asks for it.
                var objectInfo = new JsonObjectInfoValues<MetricSettings>()
                {
                    ObjectCreator = static () => new MetricSettings(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => MetricSettingsPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = JsonNumberHandling.Strict,
                    SerializeHandler = MetricSettingsSerializeHandler
                };

                info = JsonMetadataServices.CreateObjectInfo<MetricSettings>(options, objectInfo);
            }

            if (makeReadOnly)
            {
                info.MakeReadOnly();
            }

            return info;
        }

        /// <summary>
        /// Describes MetricSettings with the same category, enabled and retentionPolicy entries as
        /// LogSettingsDto, plus timeGrain at index 3, for four entries in all.
        /// </summary>
        private static JsonPropertyInfo[] MetricSettingsPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[4];

            var info0Values = new JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(MetricSettings),
                Converter = null,
                Getter = static obj => ((MetricSettings)obj).Category,
                Setter = static (obj, value) => ((MetricSettings)obj).Category = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Category",
                JsonPropertyName = "category"
            };

            JsonPropertyInfo info0 = JsonMetadataServices.CreatePropertyInfo(options, info0Values);
            properties[0] = info0;

            var info1Values = new JsonPropertyInfoValues<bool>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(MetricSettings),
                Converter = null,
                Getter = static obj => ((MetricSettings)obj).Enabled,
                Setter = static (obj, value) => ((MetricSettings)obj).Enabled = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Enabled",
                JsonPropertyName = "enabled"
            };

            JsonPropertyInfo info1 = JsonMetadataServices.CreatePropertyInfo(options, info1Values);
            properties[1] = info1;

            var info2Values = new JsonPropertyInfoValues<RetentionPolicyDto>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(MetricSettings),
                Converter = null,
                Getter = static obj => ((MetricSettings)obj).RetentionPolicy,
                Setter = static (obj, value) => ((MetricSettings)obj).RetentionPolicy = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "RetentionPolicy",
                JsonPropertyName = "retentionPolicy"
            };

            JsonPropertyInfo info2 = JsonMetadataServices.CreatePropertyInfo(options, info2Values);
            properties[2] = info2;

            // TimeGrain is kept as a plain string, so its content is written and read as-is with
            // no format checking.
            var info3Values = new JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(MetricSettings),
                Converter = null,
                Getter = static obj => ((MetricSettings)obj).TimeGrain,
                Setter = static (obj, value) => ((MetricSettings)obj).TimeGrain = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TimeGrain",
                JsonPropertyName = "timeGrain"
            };

            JsonPropertyInfo info3 = JsonMetadataServices.CreatePropertyInfo(options, info3Values);
            properties[3] = info3;

            return properties;
        }

        /// <summary>
        /// Writes the same three properties as the LogSettingsDto handler, in the same order, and
        /// then appends timeGrain last. Null again becomes JSON null.
        /// </summary>
        private void MetricSettingsSerializeHandler(Utf8JsonWriter writer, MetricSettings? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WriteString(PropName_category, value.Category);
            writer.WriteBoolean(PropName_enabled, value.Enabled);
            writer.WritePropertyName(PropName_retentionPolicy);
            RetentionPolicyDtoSerializeHandler(writer, value.RetentionPolicy);
            // TimeGrain comes after the nested object, so it is the last property in the output.
            writer.WriteString(PropName_timeGrain, value.TimeGrain);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Uses the same lazily cached and frozen pattern as the other type-info properties.
        /// </summary>
        public JsonTypeInfo<List<MetricSettings>> ListMetricSettings
        {
            get => _ListMetricSettings ?? (_ListMetricSettings = Create_ListMetricSettings(Options, makeReadOnly: true));
        }

        private JsonTypeInfo<List<MetricSettings>> Create_ListMetricSettings(JsonSerializerOptions options, bool makeReadOnly)
        {
            JsonTypeInfo<List<MetricSettings>> info;
            // A runtime converter for List<MetricSettings> replaces the generated collection
            // metadata and its serialize handler.
            if (options.Converters.Count > 0 && GetRuntimeProvidedCustomConverter(options, typeof(List<MetricSettings>)) is { } customConverter)
            {
                info = JsonMetadataServices.CreateValueInfo<List<MetricSettings>>(options, customConverter);
            }
            else
            {
                // The collection uses a new empty list for reading and the list handler below for
                // writing.
                var objectInfo = new JsonCollectionInfoValues<List<MetricSettings>>()
                {
                    ObjectCreator = static () => new List<MetricSettings>(),
                    NumberHandling = JsonNumberHandling.Strict,
                    SerializeHandler = ListMetricSettingsSerializeHandler
                };

                info = JsonMetadataServices.CreateListInfo<List<MetricSettings>, MetricSettings>(options, objectInfo);
            }

            if (makeReadOnly)
            {
                info.MakeReadOnly();
            }

            return info;
        }

        /// <summary>
        /// Writes an array by calling MetricSettingsSerializeHandler for each item, so a null item
        /// becomes null and an empty list becomes [].
        /// </summary>
        private void ListMetricSettingsSerializeHandler(Utf8JsonWriter writer, List<MetricSettings>? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                MetricSettingsSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Builds this metadata on first access through Create_DiagnosticSettingsResourceProperties
        /// with read-only freezing, then returns the cached value.
        /// </summary>
        public JsonTypeInfo<DiagnosticSettingsResourceProperties> DiagnosticSettingsResourceProperties
        {
            get => _DiagnosticSettingsResourceProperties ?? (_DiagnosticSettingsResourceProperties = Create_DiagnosticSettingsResourceProperties(Options, makeReadOnly: true));
        }
    }
}
