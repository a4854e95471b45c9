/*
 * Supplies System.Text.Json metadata and direct writers for the LogicAppsRunsFilter and
 * ActionFilterSetting settings types, and for lists of each, as part of a JsonSerializerContext.
 * Each public JsonTypeInfo property builds its metadata on first read through a Create_ method and
 * keeps it in a backing field. Create_ methods wrap a custom converter from the options when one
 * is registered; otherwise they build object or list metadata from property initializers and
 * serialize handlers. The handlers nest: the ActionFilterSetting writer calls the list writer for
 * its two filter lists, and the list writer calls the LogicAppsRunsFilter writer for each element.
 */
#nullable disable annotations

namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization;

public partial class JsonContext : System.Text.Json.Serialization.JsonSerializerContext, System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
{
    /// <summary>
    /// Builds the property metadata used when LogicAppsRunsFilter goes through the metadata path,
    /// such as when reading JSON; the array order here matches the order the serialize handler
    /// writes.
    /// </summary>
    private static System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] LogicAppsRunsFilterPropInit(System.Text.Json.JsonSerializerOptions options)
    {
        // Sized to the two mapped properties, Enabled and Filter; adding a property to the type
        // means growing this array and adding an entry.
        var properties = new System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];

        // Converter null lets the options choose the default bool converter, and JsonPropertyName
        // null means the JSON name comes from PropertyName after any naming policy in the options.
        var info0 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogicAppsRunsFilter),
            Converter = null,
            Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogicAppsRunsFilter)obj).Enabled,
            Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogicAppsRunsFilter)obj).Enabled = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Enabled",
            JsonPropertyName = null
        };
        // CreatePropertyInfo binds these values to the given options, so the result is only valid
        // for that options instance.
        var property0 = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info0);
        properties[0] = property0;

        // Filter is a string, so a null value round-trips as JSON null.
        var info1 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogicAppsRunsFilter),
            Converter = null,
            Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogicAppsRunsFilter)obj).Filter,
            Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogicAppsRunsFilter)obj).Filter = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Filter",
            JsonPropertyName = null
        };
        var property1 = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
        properties[1] = property1;

        // The serializer fills JsonTypeInfo.Properties from this array.
        return properties;
    }

    /// <summary>
    /// Writes one LogicAppsRunsFilter straight to the writer without going through property
    /// metadata, so the property names and order here must stay in step with
    /// LogicAppsRunsFilterPropInit.
    /// </summary>
    private void LogicAppsRunsFilterSerializeHandler(System.Text.Json.Utf8JsonWriter writer, global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogicAppsRunsFilter value)
    {
        // A null instance becomes the JSON literal null instead of an object, which lets list
        // elements and nested values be null.
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        // For example, Enabled true and Filter "x" produce an object with the two members in this
        // order, Enabled then Filter.
        writer.WriteStartObject();
        writer.WriteBoolean(PropName_Enabled, value.Enabled);
        // A null Filter is written as a JSON null value for that member.
        writer.WriteString(PropName_Filter, value.Filter);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Metadata for List of LogicAppsRunsFilter, built from the context's Options on first read and
    /// then returned from the cached field.
    /// </summary>
    public System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogicAppsRunsFilter>> ListLogicAppsRunsFilter
    {
        // The ??= only calls Create_ while the field is still null; later reads return the same
        // frozen instance.
        get => _ListLogicAppsRunsFilter ??= Create_ListLogicAppsRunsFilter(Options, makeReadOnly: true);
    }

    /// <summary>
    /// Builds list metadata, or converter-based metadata when the options supply a matching custom
    /// converter; makeReadOnly decides whether the result is frozen before being returned.
    /// </summary>
    private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogicAppsRunsFilter>> Create_ListLogicAppsRunsFilter(System.Text.Json.JsonSerializerOptions options, bool makeReadOnly)
    {
        System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogicAppsRunsFilter>> jsonTypeInfo;
        System.Text.Json.Serialization.JsonConverter customConverter;
        // The Count check skips the converter lookup when no converters are registered; a non-null
        // result from GetRuntimeProvidedCustomConverter takes priority over the built-in list
        // handling.
        if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogicAppsRunsFilter>))) != null)
        {
            // With a custom converter the list is treated as a single value, so the list handler
            // below is not used.
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogicAppsRunsFilter>>(options, customConverter);
        }
        else
        {
            var collectionInfo = new System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogicAppsRunsFilter>>
            {
                // Deserialization starts from an empty list and adds each element read from the
                // JSON array.
                ObjectCreator = static () => new global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogicAppsRunsFilter>(),
                
                NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.Strict,
                SerializeHandler = ListLogicAppsRunsFilterSerializeHandler
            };

            // The second type argument names the element type, so elements are read and written
            // with LogicAppsRunsFilter metadata.
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogicAppsRunsFilter>, global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogicAppsRunsFilter>(options, collectionInfo);
        }

        // Freezing prevents further changes to the metadata once it is handed out through the
        // cached property.
        if (makeReadOnly)
        {
            jsonTypeInfo.MakeReadOnly();
        }
        return jsonTypeInfo;
    }

    /// <summary>
    /// Writes a list as a JSON array by passing each element to the LogicAppsRunsFilter writer;
    /// ActionFilterSettingSerializeHandler also uses it for nested lists.
    /// </summary>
    private void ListLogicAppsRunsFilterSerializeHandler(System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogicAppsRunsFilter> value)
    {
        // A null list becomes JSON null, not an empty array; an empty list gives [].
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartArray();
        // An index loop over Count writes elements in list order; a null element is written as
        // null by the element handler.
        for (int i = 0; i < value.Count; i++)
        {
            LogicAppsRunsFilterSerializeHandler(writer, value[i]);
        }

        writer.WriteEndArray();
    }

    /// <summary>
    /// Metadata for ActionFilterSetting, created from Options on first read and cached in its
    /// backing field.
    /// </summary>
    public System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ActionFilterSetting> ActionFilterSetting
    {
        get => _ActionFilterSetting ??= Create_ActionFilterSetting(Options, makeReadOnly: true);
    }

    /// <summary>
    /// Same pattern as Create_ListLogicAppsRunsFilter, but builds object metadata with a
    /// parameterless constructor and lazily initialized properties.
    /// </summary>
    private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ActionFilterSetting> Create_ActionFilterSetting(System.Text.Json.JsonSerializerOptions options, bool makeReadOnly)
    {
        System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ActionFilterSetting> jsonTypeInfo;
        System.Text.Json.Serialization.JsonConverter customConverter;
        // A registered custom converter for ActionFilterSetting replaces the property-based
        // metadata entirely.
        if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ActionFilterSetting))) != null)
        {
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ActionFilterSetting>(options, customConverter);
        }
        else
        {
            // No parameterized constructor is given, so deserialization creates the object empty
            // and sets properties afterwards through the setters in ActionFilterSettingPropInit.
            var objectInfo = new System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ActionFilterSetting>
            {
                ObjectCreator = static () => new global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ActionFilterSetting(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = (_) => ActionFilterSettingPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.Strict,
                SerializeHandler = ActionFilterSettingSerializeHandler
            };

            // CreateObjectInfo ties together the creator, property initializer and direct writer
            // for the metadata path and the fast path.
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ActionFilterSetting>(options, objectInfo);
        }

        if (makeReadOnly)
        {
            jsonTypeInfo.MakeReadOnly();
        }
        return jsonTypeInfo;
    }

    /// <summary>
    /// Builds metadata for the eight serialized members of ActionFilterSetting, in the same order
    /// the serialize handler writes them.
    /// </summary>
    private static System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ActionFilterSettingPropInit(System.Text.Json.JsonSerializerOptions options)
    {
        // The count of eight covers four members declared on ActionFilterSetting and four declared
        // on TrackingSettings.
        var properties = new System.Text.Json.Serialization.Metadata.JsonPropertyInfo[8];

        // Enabled here belongs to ActionFilterSetting, separate from the Enabled entry built for
        // LogicAppsRunsFilter.
        var info0 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ActionFilterSetting),
            Converter = null,
            Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ActionFilterSetting)obj).Enabled,
            Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ActionFilterSetting)obj).Enabled = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Enabled",
            JsonPropertyName = null
        };
        var property0 = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info0);
        properties[0] = property0;

        // Description is a string and may be null, which is written as JSON null.
        var info1 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ActionFilterSetting),
            Converter = null,
            Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ActionFilterSetting)obj).Description,
            Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ActionFilterSetting)obj).Description = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Description",
            JsonPropertyName = null
        };
        var property1 = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
        properties[1] = property1;

        // ActionFilters uses the List of LogicAppsRunsFilter type, so its values are read and
        // written through that list metadata.
        var info2 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogicAppsRunsFilter>>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ActionFilterSetting),
            Converter = null,
            Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ActionFilterSetting)obj).ActionFilters,
            Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ActionFilterSetting)obj).ActionFilters = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "ActionFilters",
            JsonPropertyName = null
        };
        var property2 = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogicAppsRunsFilter>>(options, info2);
        properties[2] = property2;

        // TrackedPropertiesFilters has the same list type as ActionFilters and is handled the same
        // way.
        var info3 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogicAppsRunsFilter>>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ActionFilterSetting),
            Converter = null,
            Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ActionFilterSetting)obj).TrackedPropertiesFilters,
            Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ActionFilterSetting)obj).TrackedPropertiesFilters = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "TrackedPropertiesFilters",
            JsonPropertyName = null
        };
        var property3 = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogicAppsRunsFilter>>(options, info3);
        properties[3] = property3;

        // From here on DeclaringType is TrackingSettings, and the getter and setter cast the
        // object to TrackingSettings instead of ActionFilterSetting.
        var info4 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.TrackingSettings),
            Converter = null,
            Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.TrackingSettings)obj).LogInputProperties,
            Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.TrackingSettings)obj).LogInputProperties = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "LogInputProperties",
            JsonPropertyName = null
        };
        var property4 = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info4);
        properties[4] = property4;

        var info5 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.TrackingSettings),
            Converter = null,
            Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.TrackingSettings)obj).LogOutputProperties,
            Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.TrackingSettings)obj).LogOutputProperties = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "LogOutputProperties",
            JsonPropertyName = null
        };
        var property5 = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info5);
        properties[5] = property5;

        var info6 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.TrackingSettings),
            Converter = null,
            Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.TrackingSettings)obj).LogInputBody,
            Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.TrackingSettings)obj).LogInputBody = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "LogInputBody",
            JsonPropertyName = null
        };
        var property6 = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info6);
        properties[6] = property6;

        // LogOutputBody is the last of the four TrackingSettings flags and fills the final array
        // slot, index 7.
        var info7 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.TrackingSettings),
            Converter = null,
            Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.TrackingSettings)obj).LogOutputBody,
            Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.TrackingSettings)obj).LogOutputBody = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "LogOutputBody",
            JsonPropertyName = null
        };
        var property7 = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info7);
        properties[7] = property7;

        return properties;
    }

    /// <summary>
    /// Writes an ActionFilterSetting directly, in the same member order as
    /// ActionFilterSettingPropInit; any change to one must be matched in the other.
    /// </summary>
    private void ActionFilterSettingSerializeHandler(System.Text.Json.Utf8JsonWriter writer, global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ActionFilterSetting value)
    {
        // A null setting is written as JSON null, with none of its members.
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        // The members are written in this order: Enabled, Description, ActionFilters,
        // TrackedPropertiesFilters, then the four logging flags.
        writer.WriteStartObject();
        writer.WriteBoolean(PropName_Enabled, value.Enabled);
        writer.WriteString(PropName_Description, value.Description);
        // The property name goes out first because the list handler writes only the value, which
        // is either an array or null.
        writer.WritePropertyName(PropName_ActionFilters);
        // A null ActionFilters list comes out as "ActionFilters": null rather than an empty array.
        ListLogicAppsRunsFilterSerializeHandler(writer, value.ActionFilters);
        writer.WritePropertyName(PropName_TrackedPropertiesFilters);
        ListLogicAppsRunsFilterSerializeHandler(writer, value.TrackedPropertiesFilters);
        // The four flags come from the TrackingSettings members and are always written, even when
        // false.
        writer.WriteBoolean(PropName_LogInputProperties, value.LogInputProperties);
        writer.WriteBoolean(PropName_LogOutputProperties, value.LogOutputProperties);
        writer.WriteBoolean(PropName_LogInputBody, value.LogInputBody);
        writer.WriteBoolean(PropName_LogOutputBody, value.LogOutputBody);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Metadata for List of ActionFilterSetting, created on first read from Options and cached in
    /// its backing field like the other list property.
    /// </summary>
    public System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ActionFilterSetting>> ListActionFilterSetting
    {
        get => _ListActionFilterSetting ??= Create_ListActionFilterSetting(Options, makeReadOnly: true);
    }
}
