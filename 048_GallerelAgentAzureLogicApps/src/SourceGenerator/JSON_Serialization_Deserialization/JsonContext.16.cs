/*
 * Supplies System.Text.Json source-generated metadata and fast-path writers for
 * ResourceGroupSettings, List<ResourceGroupSettings> and LogSettings. Each public type-info
 * property builds its metadata once through a Create_ method and caches it in a backing field. A
 * Create_ method uses a custom converter when the options register one for that type; otherwise it
 * builds object or list metadata around a property initializer and a serialize handler. The list
 * handler calls the ResourceGroupSettings handler once per element, and that handler passes nested
 * members to the LogSettingsBase, TrackingSettings and List<ActionFilterSetting> handlers defined
 * elsewhere in this partial class.
 */
#nullable disable
#pragma warning disable CS0162, CS0219, CS1591, IL3050, SYSLIB1027
#pragma warning disable 1591
#pragma warning restore 1591 // warning CS1591: Missing XML comment for publicly visible type or member 'x'
#pragma warning disable 1573 // warning CS1573: Parameter 'arg' has no matching param tag in the XML comment for 'x' (but other parameters do)
#pragma warning disable 169  // warning CS0169: The private field 'x' is never used. Could occur for unreferenced private methods pertaining to suppressed XML comment warnings.

namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
    using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection;
    using Gallerel.Libraries.Models.Generic.Mustache.Actions;
    using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
    using Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi;
    using Gallerel.Libraries.Models.Generic.AutoFields;
    using Gallerel.Agent.AzureLogicApps.Models.Settings;
    using Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup;
    using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
    using Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub;
    using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
    using Gallerel.Libraries.Models.Generic.File;
    using System.Collections.Generic;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;

    public partial class JsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// Builds the ten property descriptors the serializer reads and writes for a
        /// ResourceGroupSettings, in declaration order. The last four descriptors are declared on
        /// LogSettingsBase, and their getters and setters cast the instance to LogSettingsBase.
        /// That cast only succeeds because the object is a ResourceGroupSettings that derives from
        /// LogSettingsBase.
        /// </summary>
        private static JsonPropertyInfo[] ResourceGroupSettingsPropInit(JsonSerializerOptions options)
        {
            // Converter null makes the serializer take the bool converter from the options.
            // IgnoreCondition null leaves the options' ignore policy in force. JsonPropertyName
            // null means the JSON key is "Enabled", or whatever the options' naming policy maps it
            // to.
            var info0 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ResourceGroupSettings),
                Converter = null,
                Getter = static obj => ((ResourceGroupSettings)obj).Enabled,
                Setter = static (obj, value) => ((ResourceGroupSettings)obj).Enabled = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Enabled",
                JsonPropertyName = null
            };
            // Binds the descriptor to these options, so the resulting JsonPropertyInfo must only
            // be used with this same options instance.
            var property0 = JsonMetadataServices.CreatePropertyInfo<bool>(options, info0);
            var info1 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ResourceGroupSettings),
                Converter = null,
                Getter = static obj => ((ResourceGroupSettings)obj).EnableLogging,
                Setter = static (obj, value) => ((ResourceGroupSettings)obj).EnableLogging = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "EnableLogging",
                JsonPropertyName = null
            };
            var property1 = JsonMetadataServices.CreatePropertyInfo<bool>(options, info1);
            var info2 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ResourceGroupSettings),
                Converter = null,
                Getter = static obj => ((ResourceGroupSettings)obj).Description,
                Setter = static (obj, value) => ((ResourceGroupSettings)obj).Description = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Description",
                JsonPropertyName = null
            };
            var property2 = JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            var info3 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ResourceGroupSettings),
                Converter = null,
                Getter = static obj => ((ResourceGroupSettings)obj).UseResourceGroupSettings,
                Setter = static (obj, value) => ((ResourceGroupSettings)obj).UseResourceGroupSettings = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "UseResourceGroupSettings",
                JsonPropertyName = null
            };
            var property3 = JsonMetadataServices.CreatePropertyInfo<bool>(options, info3);
            var info4 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ResourceGroupSettings),
                Converter = null,
                Getter = static obj => ((ResourceGroupSettings)obj).Name,
                Setter = static (obj, value) => ((ResourceGroupSettings)obj).Name = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null
            };
            var property4 = JsonMetadataServices.CreatePropertyInfo<string>(options, info4);
            // FailedRun holds a separate LogSettingsBase object, which is distinct from the
            // LogSettingsBase members the ResourceGroupSettings itself inherits. Its contents are
            // serialized through LogSettingsBase's own metadata.
            var info5 = new JsonPropertyInfoValues<LogSettingsBase>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ResourceGroupSettings),
                Converter = null,
                Getter = static obj => ((ResourceGroupSettings)obj).FailedRun,
                Setter = static (obj, value) => ((ResourceGroupSettings)obj).FailedRun = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "FailedRun",
                JsonPropertyName = null
            };
            var property5 = JsonMetadataServices.CreatePropertyInfo<LogSettingsBase>(options, info5);
            // From this descriptor on, DeclaringType is LogSettingsBase, because these members are
            // inherited rather than declared on ResourceGroupSettings.
            var info6 = new JsonPropertyInfoValues<TrackingSettings>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(LogSettingsBase),
                Converter = null,
                Getter = static obj => ((LogSettingsBase)obj).TriggerSetting,
                Setter = static (obj, value) => ((LogSettingsBase)obj).TriggerSetting = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TriggerSetting",
                JsonPropertyName = null
            };
            var property6 = JsonMetadataServices.CreatePropertyInfo<TrackingSettings>(options, info6);
            // On deserialization the setter replaces the whole list with the one the serializer
            // built; it does not merge with an existing list.
            var info7 = new JsonPropertyInfoValues<List<ActionFilterSetting>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(LogSettingsBase),
                Converter = null,
                Getter = static obj => ((LogSettingsBase)obj).ActionsSettings,
                Setter = static (obj, value) => ((LogSettingsBase)obj).ActionsSettings = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ActionsSettings",
                JsonPropertyName = null
            };
            var property7 = JsonMetadataServices.CreatePropertyInfo<List<ActionFilterSetting>>(options, info7);
            var info8 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(LogSettingsBase),
                Converter = null,
                Getter = static obj => ((LogSettingsBase)obj).Repetitions1stLevel,
                Setter = static (obj, value) => ((LogSettingsBase)obj).Repetitions1stLevel = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Repetitions1stLevel",
                JsonPropertyName = null
            };
            var property8 = JsonMetadataServices.CreatePropertyInfo<bool>(options, info8);
            var info9 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(LogSettingsBase),
                Converter = null,
                Getter = static obj => ((LogSettingsBase)obj).LogIsEnabled,
                Setter = static (obj, value) => ((LogSettingsBase)obj).LogIsEnabled = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "LogIsEnabled",
                JsonPropertyName = null
            };
            var property9 = JsonMetadataServices.CreatePropertyInfo<bool>(options, info9);

            // The array order is the order the metadata-driven path writes properties in. It
            // matches the order used by ResourceGroupSettingsSerializeHandler, so both paths
            // produce the same key order.
            return new JsonPropertyInfo[]
            {
                property0,
                property1,
                property2,
                property3,
                property4,
                property5,
                property6,
                property7,
                property8,
                property9,
            };
        }

        /// <summary>
        /// Fast-path writer that emits a ResourceGroupSettings directly, without going through
        /// per-property metadata. If a property is added or renamed, both this handler and
        /// ResourceGroupSettingsPropInit must change, or the two serialization paths will disagree.
        /// </summary>
        private void ResourceGroupSettingsSerializeHandler(Utf8JsonWriter writer, ResourceGroupSettings value)
        {
            // A null instance becomes the JSON literal null rather than an empty object. This lets
            // the list handler pass null elements straight through.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // Every property is written unconditionally; this handler applies no
            // ignore-when-default or ignore-when-null rule.
            writer.WriteStartObject();

            writer.WriteBoolean(PropName_Enabled, value.Enabled);
            writer.WriteBoolean(PropName_EnableLogging, value.EnableLogging);
            // If Description is null, Utf8JsonWriter writes "Description": null instead of
            // omitting the key.
            writer.WriteString(PropName_Description, value.Description);
            writer.WriteBoolean(PropName_UseResourceGroupSettings, value.UseResourceGroupSettings);
            writer.WriteString(PropName_Name, value.Name);
            // For nested objects the key is written first, and the nested handler then writes the
            // value. That value is null if FailedRun is null, because that handler checks for null
            // itself.
            writer.WritePropertyName(PropName_FailedRun);
            LogSettingsBaseSerializeHandler(writer, value.FailedRun);
            // These three values come from the inherited LogSettingsBase members of this object,
            // not from FailedRun.
            writer.WritePropertyName(PropName_TriggerSetting);
            TrackingSettingsSerializeHandler(writer, value.TriggerSetting);
            writer.WritePropertyName(PropName_ActionsSettings);
            ListActionFilterSettingSerializeHandler(writer, value.ActionsSettings);
            writer.WriteBoolean(PropName_Repetitions1stLevel, value.Repetitions1stLevel);
            writer.WriteBoolean(PropName_LogIsEnabled, value.LogIsEnabled);

            // Closes the object opened above. Each return path must leave the writer balanced,
            // which is why the null branch writes a single value and does not open an object.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Lazily created list metadata. The first read builds and freezes the info; later reads
        /// return the cached instance.
        /// </summary>
        public JsonTypeInfo<List<ResourceGroupSettings>> ListResourceGroupSettings
        {
            get => _ListResourceGroupSettings ??= Create_ListResourceGroupSettings(Options, makeReadOnly: true);
        }

        /// <summary>
        /// makeReadOnly is false only for callers that still need to adjust the info before use.
        /// The cached getter always passes true.
        /// </summary>
        private JsonTypeInfo<List<ResourceGroupSettings>> Create_ListResourceGroupSettings(JsonSerializerOptions options, bool makeReadOnly)
        {
            JsonTypeInfo<List<ResourceGroupSettings>> info = null;
            JsonConverter customConverter;
            // The Count check skips the converter lookup when the options have no converters at
            // all. If a runtime converter for List<ResourceGroupSettings> exists, it fully
            // replaces the generated list handling below.
            if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(List<ResourceGroupSettings>))) != null)
            {
                info = JsonMetadataServices.CreateValueInfo<List<ResourceGroupSettings>>(options, customConverter);
            }
            else
            {
                // ObjectCreator supplies the empty list that deserialization fills element by
                // element. NumberHandling Strict means numeric members accept only JSON numbers,
                // not quoted numbers.
                var collectionInfo = new JsonCollectionInfoValues<List<ResourceGroupSettings>>
                {
                    ObjectCreator = static () => new List<ResourceGroupSettings>(),
                    NumberHandling = JsonNumberHandling.Strict,
                    SerializeHandler = this.ListResourceGroupSettingsSerializeHandler
                };

                // The second type argument tells the serializer which element type to resolve when
                // it reads or writes each item.
                info = JsonMetadataServices.CreateListInfo<List<ResourceGroupSettings>, ResourceGroupSettings>(options, collectionInfo);
            }

            if (makeReadOnly)
            {
                // Freezing prevents later changes to the shared cached metadata, and the options
                // lock in the resolved configuration.
                info.MakeReadOnly();
            }

            return info;
        }

        /// <summary>
        /// Writes the list as a JSON array by calling the element handler for each item. A null
        /// list becomes JSON null rather than an empty array.
        /// </summary>
        private void ListResourceGroupSettingsSerializeHandler(Utf8JsonWriter writer, List<ResourceGroupSettings> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            // Indexing with Count avoids an enumerator. A list holding two elements, one of them
            // null, produces [ {...}, null ].
            for (int i = 0; i < value.Count; i++)
            {
                ResourceGroupSettingsSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Cached LogSettings metadata, created on first access with the context's Options and then
        /// frozen.
        /// </summary>
        public JsonTypeInfo<LogSettings> LogSettings
        {
            get => _LogSettings ??= Create_LogSettings(Options, makeReadOnly: true);
        }

        /// <summary>
        /// Follows the same converter-first pattern as Create_ListResourceGroupSettings, but builds
        /// object metadata instead of list metadata.
        /// </summary>
        private JsonTypeInfo<LogSettings> Create_LogSettings(JsonSerializerOptions options, bool makeReadOnly)
        {
            JsonTypeInfo<LogSettings> info = null;
            JsonConverter customConverter;
            if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(LogSettings))) != null)
            {
                info = JsonMetadataServices.CreateValueInfo<LogSettings>(options, customConverter);
            }
            else
            {
                // Because ObjectWithParameterizedConstructorCreator is null, deserialization calls
                // the parameterless constructor and then populates the object through the property
                // setters.
                var objectInfo = new JsonObjectInfoValues<LogSettings>
                {
                    ObjectCreator = static () => new LogSettings(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => LogSettingsPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = JsonNumberHandling.Strict,
                    SerializeHandler = this.LogSettingsSerializeHandler
                };

                // CreateObjectInfo ties the creator, property initializer and fast-path handler to
                // a single JsonTypeInfo. The serializer may call the handler directly when the
                // options allow the fast path.
                info = JsonMetadataServices.CreateObjectInfo<LogSettings>(options, objectInfo);
            }

            if (makeReadOnly)
            {
                // Makes the info immutable before it is stored in _LogSettings, mirroring the list
                // case above.
                info.MakeReadOnly();
            }

            return info;
        }
    }
}
