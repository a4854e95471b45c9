/*
 * Supplies System.Text.Json metadata for List forms of eight record types, so these lists can be
 * written through fixed per-type handlers. Each list type follows one pattern. A public property
 * caches the JsonTypeInfo that Options.GetTypeInfo returns. A Create_ method builds that metadata
 * for a given options instance. A serialize handler writes the list as a JSON array by handing
 * each element to that element type's own handler. The only state these members share is the set
 * of backing fields the properties fill on first read. Warning 1591 about public members without
 * XML docs is off from here to the closing restore.
 */
#pragma warning disable 1591

namespace Gallerel.Agent.AzureLogicApps.Extensions.JSON_Serialization_Deserialization;

public partial class JsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
{
    /// <summary>
    /// Typed entry point for the tenant list metadata; callers pass this to the JsonSerializer
    /// overloads that take a JsonTypeInfo, so no type lookup happens per call.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ManagedByTenantDTO>> ListManagedByTenantDTO
    {
        // The first read asks Options for the metadata and stores it in the backing field, and
        // later reads return the stored object. The ??= is not atomic, so two threads reading
        // first may both call GetTypeInfo, and the second assignment wins. The explicit cast
        // throws InvalidCastException if the options hand back metadata of another generic type.
        get => _ListManagedByTenantDTO ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ManagedByTenantDTO>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ManagedByTenantDTO>));
    }

    /// <summary>
    /// Builds the metadata for List of ManagedByTenantDTO against the given options; whatever it
    /// returns is tagged with this context as its origin before it goes back.
    /// </summary>
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ManagedByTenantDTO>> Create_ListManagedByTenantDTO(global::System.Text.Json.JsonSerializerOptions options)
    {
        // When the helper reports true, its out value is used as is and the list setup below is
        // skipped entirely. Only the OriginatingResolver assignment still runs on that path.
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ManagedByTenantDTO>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ManagedByTenantDTO>> jsonTypeInfo))
        {
            // ObjectCreator gives deserialization a fresh empty list to fill, and SerializeHandler
            // lets writing skip the general list converter and call the handler below directly.
            global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ManagedByTenantDTO>> collectionInfo = new()
            {
                ObjectCreator = () => new global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ManagedByTenantDTO>(),
                SerializeHandler = ListManagedByTenantDTOSerializeHandler
            };

            // CreateListInfo pairs the collection type with its element type, so the element
            // metadata comes from the same options when the list is read.
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ManagedByTenantDTO>, global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ManagedByTenantDTO>(options, collectionInfo);
            // Null means this list sets no number-handling rule of its own, so the options-level
            // setting applies.
            jsonTypeInfo.NumberHandling = null;
        }
        // Set on both the custom-converter path and the built path, so every returned metadata
        // object records this context as its resolver.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Writes one tenant list as a JSON array, or as a JSON null when there is no list at all.
    /// </summary>
    private void ListManagedByTenantDTOSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ManagedByTenantDTO> value)
    {
        // A null list becomes a bare null token and no brackets are written. An empty list is not
        // caught here; it falls through and produces an empty array.
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }
        writer.WriteStartArray();
        // The element handler is read once into a local delegate, so the loop invokes the same
        // delegate for every item instead of fetching it on each pass.
        var writerManagedByTenantDTOSerializeHandler = ManagedByTenantDTOSerializeHandler;
        // An indexed loop avoids allocating an enumerator, and Count is re-read on each pass.
        // Example: a list of 2 tenants writes the opening bracket, calls the handler with items 0
        // and 1, then writes the closing bracket.
        for (int i = 0; i < value.Count; i++)
        {
            // Each item, including a null item, goes to the element handler as is; this loop does
            // no null check on items.
            writerManagedByTenantDTOSerializeHandler(writer, value[i]);
        }
        writer.WriteEndArray();
    }

    /// <summary>
    /// Cached metadata for List of Metric, filled on first read in the same way as the tenant list
    /// property.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Metric>> ListMetric
    {
        // Lazy fill of the backing field from Options; the cast fails with InvalidCastException if
        // the options return metadata for a different type.
        get => _ListMetric ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Metric>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Metric>));
    }

    /// <summary>
    /// Builds List of Metric metadata for the given options, either through the custom-converter
    /// helper or through CreateListInfo.
    /// </summary>
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Metric>> Create_ListMetric(global::System.Text.Json.JsonSerializerOptions options)
    {
        // A true result here bypasses the ObjectCreator and SerializeHandler set below, so metric
        // lists are then read and written only by what the helper returned.
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Metric>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Metric>> jsonTypeInfo))
        {
            global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Metric>> collectionInfo = new()
            {
                ObjectCreator = () => new global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Metric>(),
                SerializeHandler = ListMetricSerializeHandler
            };

            // The element type argument ties each array entry to Metric metadata, which the
            // options resolve when the list is read.
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Metric>, global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Metric>(options, collectionInfo);
            jsonTypeInfo.NumberHandling = null;
        }
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Writes a metric list as a JSON array in list order, one element handler call per entry.
    /// </summary>
    private void ListMetricSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Metric> value)
    {
        // A null list becomes a null token and the method returns before any array is started.
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }
        writer.WriteStartArray();
        // The local holds MetricSerializeHandler for the whole loop.
        var writerMetricSerializeHandler = MetricSerializeHandler;
        for (int i = 0; i < value.Count; i++)
        {
            // Entries are written strictly by index from zero to Count minus one, so the array
            // order in the JSON matches the list order.
            writerMetricSerializeHandler(writer, value[i]);
        }
        writer.WriteEndArray();
    }

    /// <summary>
    /// Cached metadata for List of MetricSettings, computed once per context instance on first
    /// access.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.MetricSettings>> ListMetricSettings
    {
        get => _ListMetricSettings ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.MetricSettings>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.MetricSettings>));
    }

    /// <summary>
    /// Builds MetricSettings list metadata. Its ObjectCreator creates an empty list with no preset
    /// capacity.
    /// </summary>
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.MetricSettings>> Create_ListMetricSettings(global::System.Text.Json.JsonSerializerOptions options)
    {
        // If the helper succeeds, its metadata is used as is and no SerializeHandler is attached
        // here.
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.MetricSettings>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.MetricSettings>> jsonTypeInfo))
        {
            global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.MetricSettings>> collectionInfo = new()
            {
                ObjectCreator = () => new global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.MetricSettings>(),
                SerializeHandler = ListMetricSettingsSerializeHandler
            };

            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.MetricSettings>, global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.MetricSettings>(options, collectionInfo);
            // No per-type number rule is set here, so numeric members follow whatever the options
            // specify.
            jsonTypeInfo.NumberHandling = null;
        }
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Array writer for MetricSettings lists. It writes exactly one start-array and one end-array
    /// token per non-null list, so the writer stays balanced.
    /// </summary>
    private void ListMetricSettingsSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.MetricSettings> value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }
        writer.WriteStartArray();
        // Captures MetricSettingsSerializeHandler once for all entries.
        var writerMetricSettingsSerializeHandler = MetricSettingsSerializeHandler;
        for (int i = 0; i < value.Count; i++)
        {
            writerMetricSettingsSerializeHandler(writer, value[i]);
        }
        writer.WriteEndArray();
    }

    /// <summary>
    /// Cached metadata for List of NameValue.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.NameValue>> ListNameValue
    {
        // A second read returns the same JsonTypeInfo instance, so any later change made to it is
        // seen by every caller of this property.
        get => _ListNameValue ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.NameValue>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.NameValue>));
    }

    /// <summary>
    /// Builds NameValue list metadata in the same two-path way: the converter helper first, then
    /// CreateListInfo.
    /// </summary>
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.NameValue>> Create_ListNameValue(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.NameValue>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.NameValue>> jsonTypeInfo))
        {
            global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.NameValue>> collectionInfo = new()
            {
                ObjectCreator = () => new global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.NameValue>(),
                SerializeHandler = ListNameValueSerializeHandler
            };

            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.NameValue>, global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.NameValue>(options, collectionInfo);
            // Null defers number handling to the options.
            jsonTypeInfo.NumberHandling = null;
        }
        // Marks this context as the resolver that produced the metadata, on either path.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Writes a NameValue list. Example: a list with 3 pairs produces an array holding the output
    /// of three NameValueSerializeHandler calls, in order.
    /// </summary>
    private void ListNameValueSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.NameValue> value)
    {
        // A null list still produces a valid token, so a property holding this list serializes as
        // null instead of failing.
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }
        writer.WriteStartArray();
        var writerNameValueSerializeHandler = NameValueSerializeHandler;
        for (int i = 0; i < value.Count; i++)
        {
            writerNameValueSerializeHandler(writer, value[i]);
        }
        writer.WriteEndArray();
    }

    /// <summary>
    /// Cached metadata for List of RepetitionIndexDTO.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.RepetitionIndexDTO>> ListRepetitionIndexDTO
    {
        get => _ListRepetitionIndexDTO ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.RepetitionIndexDTO>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.RepetitionIndexDTO>));
    }

    /// <summary>
    /// Builds RepetitionIndexDTO list metadata; the OriginatingResolver assignment after the branch
    /// always runs.
    /// </summary>
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.RepetitionIndexDTO>> Create_ListRepetitionIndexDTO(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.RepetitionIndexDTO>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.RepetitionIndexDTO>> jsonTypeInfo))
        {
            global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.RepetitionIndexDTO>> collectionInfo = new()
            {
                ObjectCreator = () => new global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.RepetitionIndexDTO>(),
                SerializeHandler = ListRepetitionIndexDTOSerializeHandler
            };

            // Ties the list metadata to RepetitionIndexDTO as its element type.
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.RepetitionIndexDTO>, global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.RepetitionIndexDTO>(options, collectionInfo);
            jsonTypeInfo.NumberHandling = null;
        }
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Writes a RepetitionIndexDTO list as an array by passing each entry to
    /// RepetitionIndexDTOSerializeHandler.
    /// </summary>
    private void ListRepetitionIndexDTOSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.RepetitionIndexDTO> value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }
        writer.WriteStartArray();
        var writerRepetitionIndexDTOSerializeHandler = RepetitionIndexDTOSerializeHandler;
        // Zero entries means the loop body never runs, and the output is just the opening and
        // closing brackets.
        for (int i = 0; i < value.Count; i++)
        {
            writerRepetitionIndexDTOSerializeHandler(writer, value[i]);
        }
        writer.WriteEndArray();
    }

    /// <summary>
    /// Cached metadata for List of Request, filled on first read.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request>> ListRequest
    {
        get => _ListRequest ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request>));
    }

    /// <summary>
    /// Builds Request list metadata for the given options.
    /// </summary>
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request>> Create_ListRequest(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request>> jsonTypeInfo))
        {
            global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request>> collectionInfo = new()
            {
                ObjectCreator = () => new global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request>(),
                SerializeHandler = ListRequestSerializeHandler
            };

            // When read, entries are added to the list that ObjectCreator produced.
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request>, global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request>(options, collectionInfo);
            jsonTypeInfo.NumberHandling = null;
        }
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Writes a Request list. It returns early with a null token when the list itself is null.
    /// </summary>
    private void ListRequestSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.Request> value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }
        writer.WriteStartArray();
        // RequestSerializeHandler is read once before the loop starts.
        var writerRequestSerializeHandler = RequestSerializeHandler;
        for (int i = 0; i < value.Count; i++)
        {
            writerRequestSerializeHandler(writer, value[i]);
        }
        writer.WriteEndArray();
    }

    /// <summary>
    /// Cached metadata for List of ResourceGroupDTO.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ResourceGroupDTO>> ListResourceGroupDTO
    {
        get => _ListResourceGroupDTO ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ResourceGroupDTO>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ResourceGroupDTO>));
    }

    /// <summary>
    /// Builds ResourceGroupDTO list metadata. The branch taken decides whether
    /// ListResourceGroupDTOSerializeHandler is attached at all.
    /// </summary>
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ResourceGroupDTO>> Create_ListResourceGroupDTO(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ResourceGroupDTO>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ResourceGroupDTO>> jsonTypeInfo))
        {
            global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ResourceGroupDTO>> collectionInfo = new()
            {
                ObjectCreator = () => new global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ResourceGroupDTO>(),
                SerializeHandler = ListResourceGroupDTOSerializeHandler
            };

            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ResourceGroupDTO>, global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ResourceGroupDTO>(options, collectionInfo);
            // Leaves number handling to the options for this list type.
            jsonTypeInfo.NumberHandling = null;
        }
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Writes a ResourceGroupDTO list as a JSON array.
    /// </summary>
    private void ListResourceGroupDTOSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.ResourceGroupDTO> value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }
        writer.WriteStartArray();
        var writerResourceGroupDTOSerializeHandler = ResourceGroupDTOSerializeHandler;
        for (int i = 0; i < value.Count; i++)
        {
            // Each group is written in full before the next one starts, so nested output from the
            // element handler stays inside this array.
            writerResourceGroupDTOSerializeHandler(writer, value[i]);
        }
        writer.WriteEndArray();
    }

    /// <summary>
    /// Cached metadata for List of StandardWorkFlowDto, exposed like the other list properties.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.StandardWorkFlowDto>> ListStandardWorkFlowDto
    {
        // Fills the backing field from Options on first read. The cast requires the options to
        // return metadata typed for exactly this list type.
        get => _ListStandardWorkFlowDto ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.StandardWorkFlowDto>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.StandardWorkFlowDto>));
    }
}
#pragma warning restore 1591
