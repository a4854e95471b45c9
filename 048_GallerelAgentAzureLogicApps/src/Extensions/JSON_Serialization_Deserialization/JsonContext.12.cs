/*
 * Builds and caches System.Text.Json metadata for lists of the agent's workflow, website, run
 * action repetition, runtime log, action filter and settings types. Each list type follows the
 * same path. A public property fetches its JsonTypeInfo through Options.GetTypeInfo and keeps it
 * in a field for later reads. A Create_ method builds that info unless a runtime custom converter
 * supplies it. A serialize handler writes the list as a JSON array by passing each element to that
 * type's single-item handler. Every Create_ method marks this context as the originating resolver
 * on both paths and leaves NumberHandling to the options.
 */
#pragma warning disable CS0162

namespace Gallerel.Agent.AzureLogicApps.Extensions.JSON_Serialization_Deserialization;

using Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

/// <summary> The JSON Source Generator context. </summary>
public partial class JsonContext : JsonSerializerContext
{
    /// <summary>
    /// Returns metadata for List&lt;StandardWorkFlowDto&gt;. If a runtime custom converter supplies
    /// metadata, that is used; otherwise this builds list metadata whose write path is
    /// ListStandardWorkFlowDtoSerializeHandler.
    /// </summary>
    private JsonTypeInfo<List<StandardWorkFlowDto>> Create_ListStandardWorkFlowDto(JsonSerializerOptions options)
    {
        // A true result means the out value is used as it is and the list description below is
        // skipped. A false result means jsonTypeInfo is replaced inside the block before it is
        // used.
        if (!TryGetTypeInfoForRuntimeCustomConverter<List<StandardWorkFlowDto>>(options, out JsonTypeInfo<List<StandardWorkFlowDto>> jsonTypeInfo))
        {
            // ObjectCreator gives reading a fresh empty list to fill. SerializeHandler gives
            // writing a direct routine for the whole list.
            JsonCollectionInfoValues<List<StandardWorkFlowDto>> collectionInfo = new()
            {
                ObjectCreator = static () => new List<StandardWorkFlowDto>(),
                SerializeHandler = ListStandardWorkFlowDtoSerializeHandler
            };

            // CreateListInfo pairs the list type with its element type, so reading uses the
            // StandardWorkFlowDto metadata that the options resolve for each item.
            jsonTypeInfo = JsonMetadataServices.CreateListInfo<List<StandardWorkFlowDto>, StandardWorkFlowDto>(options, collectionInfo);
            // Null means there is no per-type override, so the NumberHandling setting of the
            // options applies to this list.
            jsonTypeInfo.NumberHandling = null;
        }

        // This is set after the branch so that converter-supplied info and built info both record
        // this context as the resolver that produced them.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Writes JSON null for a null list and otherwise an array in list order. For example, a
    /// two-item list becomes [first, second], with each item written by
    /// StandardWorkFlowDtoSerializeHandler, and an empty list becomes [].
    /// </summary>
    private void ListStandardWorkFlowDtoSerializeHandler(Utf8JsonWriter writer, List<StandardWorkFlowDto> value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            // Returning here keeps the writer from opening an array after it has already written
            // the null token.
            return;
        }

        writer.WriteStartArray();
        // The loop goes by index up to Count, so elements come out in their stored order.
        for (int i = 0; i < value.Count; i++)
        {
            StandardWorkFlowDtoSerializeHandler(writer, value[i]);
        }

        writer.WriteEndArray();
    }
    
    /// <summary>
    /// Gets the <seealso cref="List{T}"/> of <see cref="WebSiteDto"/> type info.
    /// </summary>
    public JsonTypeInfo<List<WebSiteDto>> ListWebSiteDto => _ListWebSiteDto ??= (JsonTypeInfo<List<WebSiteDto>>)Options.GetTypeInfo(typeof(List<WebSiteDto>));

    /// <summary>
    /// Follows the same steps as the workflow list builder above, for websites: converter metadata
    /// wins, otherwise list metadata that writes through ListWebSiteDtoSerializeHandler.
    /// </summary>
    private JsonTypeInfo<List<WebSiteDto>> Create_ListWebSiteDto(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<List<WebSiteDto>>(options, out JsonTypeInfo<List<WebSiteDto>> jsonTypeInfo))
        {
            JsonCollectionInfoValues<List<WebSiteDto>> collectionInfo = new()
            {
                ObjectCreator = static () => new List<WebSiteDto>(),
                SerializeHandler = ListWebSiteDtoSerializeHandler
            };

            jsonTypeInfo = JsonMetadataServices.CreateListInfo<List<WebSiteDto>, WebSiteDto>(options, collectionInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        // Runs on both paths, so even converter-supplied website metadata is tagged with this
        // context.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Null list gives JSON null and an empty list gives []. Otherwise each website is written in
    /// order between the array brackets.
    /// </summary>
    private void ListWebSiteDtoSerializeHandler(Utf8JsonWriter writer, List<WebSiteDto> value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartArray();
        for (int i = 0; i < value.Count; i++)
        {
            // Each element is passed as it is to WebSiteDtoSerializeHandler, which decides how a
            // single website, null or not, appears in the array.
            WebSiteDtoSerializeHandler(writer, value[i]);
        }

        writer.WriteEndArray();
    }
    /// <summary>
    /// Gets the <seealso cref="List{T}"/> of <see cref="WorkflowDTO"/> type info.
    /// </summary>
    public JsonTypeInfo<List<WorkflowDTO>> ListWorkflowDTO => _ListWorkflowDTO ??= (JsonTypeInfo<List<WorkflowDTO>>)Options.GetTypeInfo(typeof(List<WorkflowDTO>));

    /// <summary>
    /// Builds the List&lt;WorkflowDTO&gt; metadata the same way, with
    /// ListWorkflowDTOSerializeHandler as the direct writer when no runtime converter claims the
    /// type.
    /// </summary>
    private JsonTypeInfo<List<WorkflowDTO>> Create_ListWorkflowDTO(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<List<WorkflowDTO>>(options, out JsonTypeInfo<List<WorkflowDTO>> jsonTypeInfo))
        {
            JsonCollectionInfoValues<List<WorkflowDTO>> collectionInfo = new()
            {
                ObjectCreator = static () => new List<WorkflowDTO>(),
                SerializeHandler = ListWorkflowDTOSerializeHandler
            };

            jsonTypeInfo = JsonMetadataServices.CreateListInfo<List<WorkflowDTO>, WorkflowDTO>(options, collectionInfo);
            // Left null so that the number handling in the options, not a per-type value, governs
            // this list.
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Three workflows produce one array holding three entries in list order, and a null list
    /// produces null rather than an empty array.
    /// </summary>
    private void ListWorkflowDTOSerializeHandler(Utf8JsonWriter writer, List<WorkflowDTO> value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartArray();
        for (int i = 0; i < value.Count; i++)
        {
            WorkflowDTOSerializeHandler(writer, value[i]);
        }

        writer.WriteEndArray();
    }
    /// <summary>
    /// Gets the <seealso cref="List{T}"/> of <see cref="WorkflowRunActionRepetitionDTO"/> type info.
    /// </summary>
    public JsonTypeInfo<List<WorkflowRunActionRepetitionDTO>> ListWorkflowRunActionRepetitionDTO => _ListWorkflowRunActionRepetitionDTO ??= (JsonTypeInfo<List<WorkflowRunActionRepetitionDTO>>)Options.GetTypeInfo(typeof(List<WorkflowRunActionRepetitionDTO>));

    /// <summary>
    /// Metadata for lists of run action repetitions. The converter check comes first, and only a
    /// false result leads to the list description.
    /// </summary>
    private JsonTypeInfo<List<WorkflowRunActionRepetitionDTO>> Create_ListWorkflowRunActionRepetitionDTO(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<List<WorkflowRunActionRepetitionDTO>>(options, out JsonTypeInfo<List<WorkflowRunActionRepetitionDTO>> jsonTypeInfo))
        {
            JsonCollectionInfoValues<List<WorkflowRunActionRepetitionDTO>> collectionInfo = new()
            {
                ObjectCreator = static () => new List<WorkflowRunActionRepetitionDTO>(),
                SerializeHandler = ListWorkflowRunActionRepetitionDTOSerializeHandler
            };

            // The repetition element type named here is the one the options resolve when the list
            // is read item by item.
            jsonTypeInfo = JsonMetadataServices.CreateListInfo<List<WorkflowRunActionRepetitionDTO>, WorkflowRunActionRepetitionDTO>(options, collectionInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Writes the repetitions in index order between WriteStartArray and WriteEndArray, with each
    /// item handled by WorkflowRunActionRepetitionDTOSerializeHandler.
    /// </summary>
    private void ListWorkflowRunActionRepetitionDTOSerializeHandler(Utf8JsonWriter writer, List<WorkflowRunActionRepetitionDTO> value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartArray();
        for (int i = 0; i < value.Count; i++)
        {
            WorkflowRunActionRepetitionDTOSerializeHandler(writer, value[i]);
        }

        writer.WriteEndArray();
    }
    /// <summary>
    /// Gets the <seealso cref="List{T}"/> of <see cref="WorkflowRuntimeLog"/> type info.
    /// </summary>
    public JsonTypeInfo<List<WorkflowRuntimeLog>> ListWorkflowRuntimeLog => _ListWorkflowRuntimeLog ??= (JsonTypeInfo<List<WorkflowRuntimeLog>>)Options.GetTypeInfo(typeof(List<WorkflowRuntimeLog>));

    /// <summary>
    /// Builds metadata for lists of runtime log entries and stamps this context as its resolver on
    /// both paths.
    /// </summary>
    private JsonTypeInfo<List<WorkflowRuntimeLog>> Create_ListWorkflowRuntimeLog(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<List<WorkflowRuntimeLog>>(options, out JsonTypeInfo<List<WorkflowRuntimeLog>> jsonTypeInfo))
        {
            JsonCollectionInfoValues<List<WorkflowRuntimeLog>> collectionInfo = new()
            {
                ObjectCreator = static () => new List<WorkflowRuntimeLog>(),
                SerializeHandler = ListWorkflowRuntimeLogSerializeHandler
            };

            jsonTypeInfo = JsonMetadataServices.CreateListInfo<List<WorkflowRuntimeLog>, WorkflowRuntimeLog>(options, collectionInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// The start and end array calls always run as a pair once the null check has passed, so the
    /// writer stays balanced for any count, including zero.
    /// </summary>
    private void ListWorkflowRuntimeLogSerializeHandler(Utf8JsonWriter writer, List<WorkflowRuntimeLog> value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartArray();
        for (int i = 0; i < value.Count; i++)
        {
            // Each log entry is written by WorkflowRuntimeLogSerializeHandler at its position in
            // the list.
            WorkflowRuntimeLogSerializeHandler(writer, value[i]);
        }

        writer.WriteEndArray();
    }
    /// <summary>
    /// Gets the <seealso cref="List{T}"/> of <see cref="ActionFilterSetting"/> type info.
    /// </summary>
    public JsonTypeInfo<List<ActionFilterSetting>> ListActionFilterSetting => _ListActionFilterSetting ??= (JsonTypeInfo<List<ActionFilterSetting>>)Options.GetTypeInfo(typeof(List<ActionFilterSetting>));

    /// <summary>
    /// Metadata for lists of action filter settings, following the same converter-first order as
    /// the other Create_ methods in this context.
    /// </summary>
    private JsonTypeInfo<List<ActionFilterSetting>> Create_ListActionFilterSetting(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<List<ActionFilterSetting>>(options, out JsonTypeInfo<List<ActionFilterSetting>> jsonTypeInfo))
        {
            JsonCollectionInfoValues<List<ActionFilterSetting>> collectionInfo = new()
            {
                ObjectCreator = static () => new List<ActionFilterSetting>(),
                SerializeHandler = ListActionFilterSettingSerializeHandler
            };

            jsonTypeInfo = JsonMetadataServices.CreateListInfo<List<ActionFilterSetting>, ActionFilterSetting>(options, collectionInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// A null filter list becomes JSON null, while an empty one becomes [], so the two cases stay
    /// distinct in the output.
    /// </summary>
    private void ListActionFilterSettingSerializeHandler(Utf8JsonWriter writer, List<ActionFilterSetting> value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartArray();
        for (int i = 0; i < value.Count; i++)
        {
            // ActionFilterSettingSerializeHandler writes each filter, so changes to how one filter
            // looks belong there, not in this loop.
            ActionFilterSettingSerializeHandler(writer, value[i]);
        }

        writer.WriteEndArray();
    }
    /// <summary>
    /// Gets the <seealso cref="List{T}"/> of <see cref="EventHubSettings"/> type info.
    /// </summary>
    public JsonTypeInfo<List<EventHubSettings>> ListEventHubSettings => _ListEventHubSettings ??= (JsonTypeInfo<List<EventHubSettings>>)Options.GetTypeInfo(typeof(List<EventHubSettings>));

    /// <summary>
    /// Metadata for lists of event stream settings. ObjectCreator supplies the empty list that
    /// reading fills.
    /// </summary>
    private JsonTypeInfo<List<EventHubSettings>> Create_ListEventHubSettings(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<List<EventHubSettings>>(options, out JsonTypeInfo<List<EventHubSettings>> jsonTypeInfo))
        {
            JsonCollectionInfoValues<List<EventHubSettings>> collectionInfo = new()
            {
                ObjectCreator = static () => new List<EventHubSettings>(),
                SerializeHandler = ListEventHubSettingsSerializeHandler
            };

            jsonTypeInfo = JsonMetadataServices.CreateListInfo<List<EventHubSettings>, EventHubSettings>(options, collectionInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        // Tags the settings list metadata with this context whichever branch produced it.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Writes the settings as an array in stored order. For example, one entry gives a single-item
    /// array produced by EventHubSettingsSerializeHandler.
    /// </summary>
    private void ListEventHubSettingsSerializeHandler(Utf8JsonWriter writer, List<EventHubSettings> value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartArray();
        for (int i = 0; i < value.Count; i++)
        {
            EventHubSettingsSerializeHandler(writer, value[i]);
        }

        // Closes the array opened before the loop. Skipping it would leave the writer inside an
        // unfinished array.
        writer.WriteEndArray();
    }
    /// <summary>
    /// Gets the <seealso cref="List{T}"/> of <see cref="LoggingExcludeFilter"/> type info.
    /// </summary>
    public JsonTypeInfo<List<LoggingExcludeFilter>> ListLoggingExcludeFilter => _ListLoggingExcludeFilter ??= (JsonTypeInfo<List<LoggingExcludeFilter>>)Options.GetTypeInfo(typeof(List<LoggingExcludeFilter>));
}
