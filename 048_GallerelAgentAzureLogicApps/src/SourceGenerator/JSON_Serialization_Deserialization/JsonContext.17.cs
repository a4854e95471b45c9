/*
 * Supplies System.Text.Json metadata and write routines for subscription log settings, exclude
 * filters, lists of exclude filters, nullable DateTime and the look-back enum, as part of the
 * JsonContext serializer context. Each public JsonTypeInfo property builds its metadata on first
 * read through a matching Create_ method, caches it in a backing field and locks it read-only. A
 * Create_ method first asks the options for a runtime custom converter. Only when none is found
 * does it build object or list metadata, whose property list comes from a PropInit method and
 * whose direct writing path is a SerializeHandler. The handlers write JSON straight to a
 * Utf8JsonWriter and nest by calling each other, as the list handler does by calling the
 * single-filter handler once per item.
 */
#nullable disable

using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
    public partial class JsonContext : System.Text.Json.Serialization.JsonSerializerContext, System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Builds the eight property descriptors used to read and write a Subscription.LogSettings.
        /// The first four are declared on LogSettings itself and the last four on
        /// ResourceGroup.LogSettingsBase. The getters for those last four cast the instance to
        /// LogSettingsBase, which works only because a LogSettings is a LogSettingsBase. The array
        /// slots follow the same order as the writes in LogSettingsSerializeHandler.
        /// </summary>
        private static System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] LogSettingsPropInit(System.Text.Json.JsonSerializerOptions options)
        {
            // Eight slots, one for each of the indexes 0 to 7 filled below; the size must change
            // together with the number of descriptors.
            System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new System.Text.Json.Serialization.Metadata.JsonPropertyInfo[8];

            // Each descriptor pairs the CLR property name with static getter and setter lambdas
            // that cast the untyped instance, so members are reached without reflection. A null
            // Converter lets the options pick the converter for the property type. A null
            // JsonPropertyName leaves the JSON name to PropertyName and any naming policy in the
            // options.
            System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool> info0 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.LogSettings),
                Converter = null,
                Getter = static (object obj) => ((Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.LogSettings)obj).Enabled,

                Setter = static (object obj, bool value) => ((Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.LogSettings)obj).Enabled = value
                ,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Enabled",
                JsonPropertyName = null
            };
            // CreatePropertyInfo turns the descriptor values into a JsonPropertyInfo bound to the
            // given options, and the result is stored at the index matching its position in the
            // writer order.
            System.Text.Json.Serialization.Metadata.JsonPropertyInfo metadata0 = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            properties[0] = metadata0;

            System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info1 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.LogSettings),
                Converter = null,
                Getter = static (object obj) => ((Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.LogSettings)obj).LogAPI,

                Setter = static (object obj, string value) => ((Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.LogSettings)obj).LogAPI = value
                ,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "LogAPI",
                JsonPropertyName = null
            };
            System.Text.Json.Serialization.Metadata.JsonPropertyInfo metadata1 = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1] = metadata1;

            System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int> info2 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.LogSettings),
                Converter = null,
                Getter = static (object obj) => ((Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.LogSettings)obj).LogAgentId,

                Setter = static (object obj, int value) => ((Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.LogSettings)obj).LogAgentId = value
                ,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "LogAgentId",
                JsonPropertyName = null
            };
            System.Text.Json.Serialization.Metadata.JsonPropertyInfo metadata2 = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
            properties[2] = metadata2;

            // FailedRun is declared on LogSettings but typed as ResourceGroup.LogSettingsBase, so
            // its nested object is described by the LogSettingsBase metadata resolved through the
            // options, not by these eight entries.
            System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogSettingsBase> info3 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogSettingsBase>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.LogSettings),
                Converter = null,
                Getter = static (object obj) => ((Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.LogSettings)obj).FailedRun,

                Setter = static (object obj, Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogSettingsBase value) => ((Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.LogSettings)obj).FailedRun = value
                ,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "FailedRun",
                JsonPropertyName = null
            };
            System.Text.Json.Serialization.Metadata.JsonPropertyInfo metadata3 = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);
            properties[3] = metadata3;

            // From here on DeclaringType is LogSettingsBase, because TriggerSetting,
            // ActionsSettings, Repetitions1stLevel and LogIsEnabled are inherited members of the
            // base type.
            System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.TrackingSettings> info4 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.TrackingSettings>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogSettingsBase),
                Converter = null,
                Getter = static (object obj) => ((Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogSettingsBase)obj).TriggerSetting,

                Setter = static (object obj, Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.TrackingSettings value) => ((Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogSettingsBase)obj).TriggerSetting = value
                ,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "TriggerSetting",
                JsonPropertyName = null
            };
            System.Text.Json.Serialization.Metadata.JsonPropertyInfo metadata4 = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);
            properties[4] = metadata4;

            // ActionsSettings holds a List of ActionFilterSetting, so reading and writing its
            // elements depends on the list metadata for that type, not on this descriptor.
            System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<List<Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ActionFilterSetting>> info5 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<List<Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ActionFilterSetting>>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogSettingsBase),
                Converter = null,
                Getter = static (object obj) => ((Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogSettingsBase)obj).ActionsSettings,

                Setter = static (object obj, List<Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ActionFilterSetting> value) => ((Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogSettingsBase)obj).ActionsSettings = value
                ,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "ActionsSettings",
                JsonPropertyName = null
            };
            System.Text.Json.Serialization.Metadata.JsonPropertyInfo metadata5 = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info5);
            properties[5] = metadata5;

            // Repetitions1stLevel and LogIsEnabled are plain bools with default number handling
            // and no ignore condition of their own, so any ignore behaviour for them falls back to
            // the options.
            System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool> info6 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogSettingsBase),
                Converter = null,
                Getter = static (object obj) => ((Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogSettingsBase)obj).Repetitions1stLevel,

                Setter = static (object obj, bool value) => ((Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogSettingsBase)obj).Repetitions1stLevel = value
                ,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Repetitions1stLevel",
                JsonPropertyName = null
            };
            System.Text.Json.Serialization.Metadata.JsonPropertyInfo metadata6 = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info6);
            properties[6] = metadata6;

            System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool> info7 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogSettingsBase),
                Converter = null,
                Getter = static (object obj) => ((Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogSettingsBase)obj).LogIsEnabled,

                Setter = static (object obj, bool value) => ((Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogSettingsBase)obj).LogIsEnabled = value
                ,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "LogIsEnabled",
                JsonPropertyName = null
            };
            System.Text.Json.Serialization.Metadata.JsonPropertyInfo metadata7 = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info7);
            properties[7] = metadata7;

            return properties;
        }

        /// <summary>
        /// Direct write path for Subscription.LogSettings that emits all eight members in
        /// descriptor order and never consults the property metadata. Ignore conditions and naming
        /// policies from the options therefore have no effect here, and every key comes from a
        /// PropName_ field.
        /// </summary>
        void LogSettingsSerializeHandler(System.Text.Json.Utf8JsonWriter writer, Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.LogSettings? value)
        {
            // A null LogSettings becomes the JSON literal null instead of an empty object, and
            // nothing else is written for it.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // Example: Enabled true, LogAPI "api" and LogAgentId 7 produce a boolean, a string and
            // a number under their PropName_ keys, in that order, before the nested members; a
            // null LogAPI is written by WriteString as JSON null.
            writer.WriteBoolean(PropName_Enabled, ((Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.LogSettings)value).Enabled);
            writer.WriteString(PropName_LogAPI, ((Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.LogSettings)value).LogAPI);
            writer.WriteNumber(PropName_LogAgentId, ((Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.LogSettings)value).LogAgentId);
            // For nested members the name is written first and the value is left to the matching
            // handler, which must then write exactly one JSON value (an object, array or null) so
            // the writer stays in a valid state.
            writer.WritePropertyName(PropName_FailedRun);
            LogSettingsBaseSerializeHandler(writer, ((Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.LogSettings)value).FailedRun);
            // TriggerSetting and ActionsSettings are read through the LogSettings cast, while the
            // metadata reaches them through LogSettingsBase; through inheritance both paths read
            // the same member.
            writer.WritePropertyName(PropName_TriggerSetting);
            TrackingSettingsSerializeHandler(writer, ((Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.LogSettings)value).TriggerSetting);
            // The list handler writes the whole array, or null, as the single value for this name.
            writer.WritePropertyName(PropName_ActionsSettings);
            ListActionFilterSettingSerializeHandler(writer, ((Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.LogSettings)value).ActionsSettings);
            // Both bools are written unconditionally, so false values still appear in the output,
            // unlike a path that applies an ignore-when-default option.
            writer.WriteBoolean(PropName_Repetitions1stLevel, ((Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.LogSettings)value).Repetitions1stLevel);
            writer.WriteBoolean(PropName_LogIsEnabled, ((Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.LogSettings)value).LogIsEnabled);

            // Closes the object opened before the first member; every return path after
            // WriteStartObject must reach this call to keep the writer balanced.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Builds the ExcludeFilter metadata on first read and caches it in _ExcludeFilter. The ??=
        /// assignment takes no lock, so two threads reading at once may each build an instance, and
        /// the field keeps whichever assignment lands last.
        /// </summary>
        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.ExcludeFilter> ExcludeFilter
        {
            get => _ExcludeFilter ??= Create_ExcludeFilter(Options, makeReadOnly: true);
        }

        /// <summary>
        /// Returns either converter-backed value metadata or object metadata and freezes it when
        /// asked; the ExcludeFilter property always passes makeReadOnly true.
        /// </summary>
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.ExcludeFilter> Create_ExcludeFilter(System.Text.Json.JsonSerializerOptions options, bool makeReadOnly)
        {
            System.Text.Json.Serialization.Metadata.JsonTypeInfo<Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.ExcludeFilter> objectInfo;
            System.Text.Json.Serialization.JsonConverter customConverter;
            // The Count check skips the converter lookup when the options hold no converters. When
            // a converter for ExcludeFilter is found, it takes over all reading and writing, and
            // no property list or direct handler is attached.
            if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.ExcludeFilter))) != null)
            {
                objectInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.ExcludeFilter>(options, customConverter);
            }
            else
            {
                // Without a custom converter, instances come from the parameterless constructor
                // and are filled through setters, since no parameterized-constructor creator or
                // constructor parameter metadata is given. The PropertyMetadataInitializer lambda
                // ignores its argument and uses the captured options, deferring
                // ExcludeFilterPropInit until the property list is first needed. Strict number
                // handling rejects numbers that arrive as quoted strings.
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.ExcludeFilter> objectInfoInit = new()
                {
                    ObjectCreator = static () => new global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.ExcludeFilter(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => ExcludeFilterPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.Strict,
                    SerializeHandler = ExcludeFilterSerializeHandler
                };

                objectInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.ExcludeFilter>(options, objectInfoInit);
            }

            // MakeReadOnly locks the metadata so later changes throw; a caller passing false can
            // still adjust it before using it.
            if (makeReadOnly)
            {
                objectInfo.MakeReadOnly();
            }

            return objectInfo;
        }


        /// <summary>
        /// Describes the single Filter string property of ExcludeFilter; the one-slot array matches
        /// the one descriptor filled at index 0.
        /// </summary>
        private static System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ExcludeFilterPropInit(System.Text.Json.JsonSerializerOptions options)
        {
            System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new System.Text.Json.Serialization.Metadata.JsonPropertyInfo[1];

            // The lambda parameter types here are inferred from JsonPropertyInfoValues<string>, so
            // obj is object and value is string, the same as in the explicitly typed descriptors
            // above.
            System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info0 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.ExcludeFilter),
                Converter = null,
                Getter = static (obj) => ((global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.ExcludeFilter)obj).Filter,

                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.ExcludeFilter)obj).Filter = value
                ,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Filter",
                JsonPropertyName = null
            };
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo metadata0 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);

            properties[0] = metadata0;
            return properties;
        }

        /// <summary>
        /// Writes an ExcludeFilter as an object holding only its Filter string, or as JSON null for
        /// a null instance. For example, Filter "abc" yields one object with the string "abc" under
        /// the PropName_Filter key.
        /// </summary>
        void ExcludeFilterSerializeHandler(System.Text.Json.Utf8JsonWriter writer, Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.ExcludeFilter? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WriteString(PropName_Filter, ((Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.ExcludeFilter)value).Filter);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Same lazy, unlocked caching as ExcludeFilter, here for List&lt;ExcludeFilter&gt;
        /// metadata held in _ListExcludeFilter.
        /// </summary>
        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<List<Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.ExcludeFilter>> ListExcludeFilter
        {
            get => _ListExcludeFilter ??= Create_ListExcludeFilter(Options, makeReadOnly: true);
        }

        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<List<Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.ExcludeFilter>> Create_ListExcludeFilter(System.Text.Json.JsonSerializerOptions options, bool makeReadOnly)
        {
            System.Text.Json.Serialization.Metadata.JsonTypeInfo<List<Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.ExcludeFilter>> collectionInfo;
            System.Text.Json.Serialization.JsonConverter customConverter;
            // The lookup is keyed on List<ExcludeFilter> itself, so only a converter matching the
            // whole list type replaces the list metadata built below.
            if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.ExcludeFilter>))) != null)
            {
                collectionInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.ExcludeFilter>>(options, customConverter);
            }
            else
            {
                // Deserialization starts from an empty list and appends each element read.
                // CreateListInfo receives both the collection type and the element type, so the
                // element type is ExcludeFilter.
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.ExcludeFilter>> collectionInfoInit = new()
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.ExcludeFilter>(),
                    NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.Strict,
                    SerializeHandler = ListExcludeFilterSerializeHandler
                };

                collectionInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.ExcludeFilter>, global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.ExcludeFilter>(
                    options,
                    collectionInfoInit);
            }

            if (makeReadOnly)
            {
                collectionInfo.MakeReadOnly();
            }

            return collectionInfo;
        }

        /// <summary>
        /// Writes a JSON array and hands each element to ExcludeFilterSerializeHandler. A null list
        /// gives null and an empty list gives []. A list whose second filter is null gives an array
        /// holding one object followed by one null.
        /// </summary>
        void ListExcludeFilterSerializeHandler(System.Text.Json.Utf8JsonWriter writer, List<Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.ExcludeFilter>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.ExcludeFilter item in value)
            {
                ExcludeFilterSerializeHandler(writer, item);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Same lazy, cached pattern for DateTime? metadata held in _NullableDateTime.
        /// </summary>
        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<System.DateTime?> NullableDateTime
        {
            get => _NullableDateTime ??= Create_NullableDateTime(Options, makeReadOnly: true);
        }

        /// <summary>
        /// A nullable DateTime has no members to describe, so both branches produce value metadata
        /// from a single converter instead of object metadata.
        /// </summary>
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<System.DateTime?> Create_NullableDateTime(System.Text.Json.JsonSerializerOptions options, bool makeReadOnly)
        {
            // The null! starting value is replaced on both branches below before it is used.
            System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTime?> nullableInfo = null!;
            System.Text.Json.Serialization.JsonConverter customConverter;
            // The converter lookup is keyed on Nullable<DateTime>, not on DateTime, and a
            // converter it finds handles null tokens as well as values.
            if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(global::System.Nullable<global::System.DateTime>))) != null)
            {
                nullableInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.DateTime?>(options, customConverter);
            }
            else
            {
                // Otherwise GetNullableConverter wraps the DateTime converter for these options,
                // so a JSON null maps to a null value and any other token is read as a DateTime.
                nullableInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.DateTime?>(
                    options,
                    global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetNullableConverter<global::System.DateTime>(options));
            }

            if (makeReadOnly)
            {
                nullableInfo.MakeReadOnly();
            }

            return nullableInfo;
        }

        /// <summary>
        /// Same lazy, cached pattern for the LookBackTimeSpanEnum metadata, built on first read by
        /// Create_LookBackTimeSpanEnum and held in _LookBackTimeSpanEnum.
        /// </summary>
        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.LookBackTimeSpanEnum> LookBackTimeSpanEnum
        {
            get => _LookBackTimeSpanEnum ??= Create_LookBackTimeSpanEnum(Options, makeReadOnly: true);
        }
    }
}
