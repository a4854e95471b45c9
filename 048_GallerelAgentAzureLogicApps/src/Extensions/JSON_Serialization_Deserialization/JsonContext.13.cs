/*
 * Supplies System.Text.Json type metadata for the agent's settings, Azure API DTOs, batch requests
 * and runtime log records, so these can be written and read without reflection. The attributes on
 * the class register the root types, and the members here add list support. For each list type
 * there is a cached public property, a Create_ factory that builds its JsonTypeInfo, and a handler
 * that writes the JSON array. A property read resolves metadata through Options. The factory
 * either defers to a custom converter from the options or builds list metadata wired to the
 * handler, and the handler passes each element to that element type's own writer.
 */
#pragma warning disable
namespace Gallerel.Agent.AzureLogicApps.Extensions.JSON_Serialization_Deserialization
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;

    // Each JsonSerializable attribute names a root type that this context can serialize and
    // deserialize, and types reachable from those roots, such as the settings lists below, get
    // metadata too. Default mode supplies both the metadata used for reading and the direct-write
    // handlers used on the fast serialization path. The closed generic forms, EventHubRecords of
    // WorkflowRuntimeLog and List of WorkflowRuntimeLog, are listed explicitly. JsonElement is
    // registered so that untyped JSON can be carried through unchanged.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Text.Json.SourceGeneration", "10.0.15.7010")]
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(GenerationMode = global::System.Text.Json.Serialization.JsonSourceGenerationMode.Default)]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.ViewModels.DiagnosticSettingsDeleteModel))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.DiagnosticSettingsResourceDto))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.ViewModels.DiagnosticsSettingsEditModel))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.SubscriptionDTO))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Contracts.Agent.Source.SourceDto))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiResourceGroupResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiWorkflowResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiWebsiteResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Contracts.Agent.ApiCollection.ApiCollectionDto))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Contracts.Agent.Mustache.ActionDto))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Contracts.Agent.AutoFields.RemoteConfigurationDto))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(Transfer))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.SettingsModel))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiLocationsResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.LocationDto))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureDiagnosticSettingsResourceResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiStandardWorkflowResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiBatchRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AppSettingsDTO))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Contracts.Agent.ApiCollection.ApiCollectionDto))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.WorkflowRunDTO))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiWorkflowRunActionRepetitionResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.BatchResponsesList))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub.WorkflowRuntimeLog))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub.EventHubRecords<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub.WorkflowRuntimeLog>))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub.WorkflowRuntimeLog>))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Text.Json.JsonElement))]
    public partial class JsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        // Builds metadata for List<LoggingExcludeFilter>. A converter in the options that handles
        // this list type takes precedence. When there is none, the metadata reads JSON by creating
        // an empty list and appending each element, and writes it through
        // ListLoggingExcludeFilterSerializeHandler. In both cases the result is stamped with this
        // context as its originating resolver before it is returned.
        private JsonTypeInfo<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.LoggingExcludeFilter>> Create_ListLoggingExcludeFilter(JsonSerializerOptions options)
        {
            // Returns true with a converter-backed JsonTypeInfo when the options carry a custom
            // converter for this list type. In that case the creator and handler below are never
            // built, and the converter governs both reading and writing.
            if (!TryGetTypeInfoForRuntimeCustomConverter<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.LoggingExcludeFilter>>(options, out JsonTypeInfo<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.LoggingExcludeFilter>> jsonTypeInfo))
            {
                var collectionInfo = new JsonCollectionInfoValues<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.LoggingExcludeFilter>>
                {
                    // Reading starts from this empty list and adds the elements in JSON order, so
                    // [a, b] yields a list with a at index 0 and b at index 1. A JSON null for the
                    // whole property yields null, not an empty list.
                    ObjectCreator = static () => new List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.LoggingExcludeFilter>(),
                    SerializeHandler = ListLoggingExcludeFilterSerializeHandler
                };
                // Pairing the list type with its element type lets reading fetch each element's
                // metadata from the same options.
                jsonTypeInfo = JsonMetadataServices.CreateListInfo<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.LoggingExcludeFilter>, global::Gallerel.Agent.AzureLogicApps.Models.Settings.LoggingExcludeFilter>(options, collectionInfo);
                // Null means there is no list-level override, so whatever NumberHandling the
                // options define applies here.
                jsonTypeInfo.NumberHandling = null;
            }
            // This runs on both branches, including the converter-backed one, so every
            // JsonTypeInfo returned by this factory reports this context as its source.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        // Writes the list directly to the writer. A null list becomes the JSON literal null, an
        // empty list becomes [], and any other list becomes an array of its elements in index
        // order. For example, a list holding two filters produces an array of two values, with the
        // filter at index 0 written first.
        private void ListLoggingExcludeFilterSerializeHandler(Utf8JsonWriter writer, List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.LoggingExcludeFilter> value)
        {
            // This check runs before WriteStartArray, so a null list never leaves an unclosed
            // array on the writer.
            if (value == null)
            {
                writer.WriteNullValue();
            }
            else
            {
                writer.WriteStartArray();
                // Counting up to Count keeps list order in the output. When Count is zero the body
                // never runs and only the two brackets are written.
                for (int i = 0; i < value.Count; i++)
                {
                    // Each entry is handed to the element type's own write handler, which writes
                    // one JSON value per element into the open array.
                    LoggingExcludeFilterSerializeHandler(writer, value[i]);
                }
                // Closes the array opened above. The start and end calls must stay paired, because
                // an unbalanced array makes the writer's validation throw or leaves the JSON
                // invalid.
                writer.WriteEndArray();
            }
        }
        // Typed accessor for List<LogicAppsRunsFilter> metadata. The first read asks
        // Options.GetTypeInfo for the type and casts the non-generic result to the typed form. The
        // result is kept in the backing field, so later reads return the same instance without
        // another lookup.
        public JsonTypeInfo<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.LogicAppsRunsFilter>> ListLogicAppsRunsFilter
        {
            get => _ListLogicAppsRunsFilter ?? (_ListLogicAppsRunsFilter = (JsonTypeInfo<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.LogicAppsRunsFilter>>)Options.GetTypeInfo(typeof(List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.LogicAppsRunsFilter>)));
        }

        // Follows the same construction as the LoggingExcludeFilter list. A custom converter for
        // this list type in the options takes over; otherwise the metadata has an empty-list
        // creator and writes through ListLogicAppsRunsFilterSerializeHandler.
        private JsonTypeInfo<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.LogicAppsRunsFilter>> Create_ListLogicAppsRunsFilter(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.LogicAppsRunsFilter>>(options, out JsonTypeInfo<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.LogicAppsRunsFilter>> jsonTypeInfo))
            {
                var collectionInfo = new JsonCollectionInfoValues<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.LogicAppsRunsFilter>>
                {
                    ObjectCreator = static () => new List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.LogicAppsRunsFilter>(),
                    SerializeHandler = ListLogicAppsRunsFilterSerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateListInfo<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.LogicAppsRunsFilter>, global::Gallerel.Agent.AzureLogicApps.Models.Settings.LogicAppsRunsFilter>(options, collectionInfo);
                // With no list-level number handling set, the options' setting applies to this
                // list as well.
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        // Writes null for a null list. Otherwise it writes a JSON array whose entries come from
        // LogicAppsRunsFilterSerializeHandler, in list order.
        private void ListLogicAppsRunsFilterSerializeHandler(Utf8JsonWriter writer, List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.LogicAppsRunsFilter> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
            }
            else
            {
                writer.WriteStartArray();
                for (int i = 0; i < value.Count; i++)
                {
                    LogicAppsRunsFilterSerializeHandler(writer, value[i]);
                }
                writer.WriteEndArray();
            }
        }
        // Cached metadata for the resource group settings list. The ?? check and the assignment
        // are separate steps, so concurrent first reads can each perform the lookup before one of
        // the results is stored.
        public JsonTypeInfo<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ResourceGroupSettings>> ListResourceGroupSettings
        {
            get => _ListResourceGroupSettings ?? (_ListResourceGroupSettings = (JsonTypeInfo<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ResourceGroupSettings>>)Options.GetTypeInfo(typeof(List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ResourceGroupSettings>)));
        }

        // Builds metadata for List<ResourceGroupSettings>. A custom converter for the list type in
        // the options takes over; otherwise reading fills a new empty list and writing goes
        // through ListResourceGroupSettingsSerializeHandler.
        private JsonTypeInfo<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ResourceGroupSettings>> Create_ListResourceGroupSettings(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ResourceGroupSettings>>(options, out JsonTypeInfo<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ResourceGroupSettings>> jsonTypeInfo))
            {
                var collectionInfo = new JsonCollectionInfoValues<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ResourceGroupSettings>>
                {
                    ObjectCreator = static () => new List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ResourceGroupSettings>(),
                    SerializeHandler = ListResourceGroupSettingsSerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateListInfo<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ResourceGroupSettings>, global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ResourceGroupSettings>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        // Emits null for a null list, [] for an empty one, and otherwise one entry per element
        // written by ResourceGroupSettingsSerializeHandler.
        private void ListResourceGroupSettingsSerializeHandler(Utf8JsonWriter writer, List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ResourceGroupSettings> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
            }
            else
            {
                writer.WriteStartArray();
                for (int i = 0; i < value.Count; i++)
                {
                    ResourceGroupSettingsSerializeHandler(writer, value[i]);
                }
                writer.WriteEndArray();
            }
        }
        // Typed accessor for List<SubscriptionSettings> metadata, resolved through Options on the
        // first read and returned from the backing field after that.
        public JsonTypeInfo<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.SubscriptionSettings>> ListSubscriptionSettings
        {
            get => _ListSubscriptionSettings ?? (_ListSubscriptionSettings = (JsonTypeInfo<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.SubscriptionSettings>>)Options.GetTypeInfo(typeof(List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.SubscriptionSettings>)));
        }

        // Gives precedence to a converter in the options for this list type. Otherwise it builds
        // list metadata with an empty-list creator, and ListSubscriptionSettingsSerializeHandler
        // as the writer.
        private JsonTypeInfo<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.SubscriptionSettings>> Create_ListSubscriptionSettings(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.SubscriptionSettings>>(options, out JsonTypeInfo<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.SubscriptionSettings>> jsonTypeInfo))
            {
                var collectionInfo = new JsonCollectionInfoValues<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.SubscriptionSettings>>
                {
                    ObjectCreator = static () => new List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.SubscriptionSettings>(),
                    SerializeHandler = ListSubscriptionSettingsSerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateListInfo<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.SubscriptionSettings>, global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.SubscriptionSettings>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            // The originating resolver is set here as well, for the converter-backed result and
            // the built result alike.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        // Writes subscription settings as a JSON array in list order, and writes a null list as
        // the JSON literal null.
        private void ListSubscriptionSettingsSerializeHandler(Utf8JsonWriter writer, List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.SubscriptionSettings> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
            }
            else
            {
                writer.WriteStartArray();
                for (int i = 0; i < value.Count; i++)
                {
                    SubscriptionSettingsSerializeHandler(writer, value[i]);
                }
                writer.WriteEndArray();
            }
        }
        // This list holds the Workflow namespace's ExcludeFilter. That is a different element type
        // from the LoggingExcludeFilter list above, so each list has its own metadata, factory and
        // handler, and the two cannot be swapped.
        public JsonTypeInfo<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.ExcludeFilter>> ListExcludeFilter
        {
            get => _ListExcludeFilter ?? (_ListExcludeFilter = (JsonTypeInfo<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.ExcludeFilter>>)Options.GetTypeInfo(typeof(List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.ExcludeFilter>)));
        }

        // Builds metadata for List<ExcludeFilter> in the same way as the other lists: a matching
        // converter in the options wins; otherwise the metadata has an empty-list creator and
        // writes through ListExcludeFilterSerializeHandler.
        private JsonTypeInfo<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.ExcludeFilter>> Create_ListExcludeFilter(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.ExcludeFilter>>(options, out JsonTypeInfo<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.ExcludeFilter>> jsonTypeInfo))
            {
                var collectionInfo = new JsonCollectionInfoValues<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.ExcludeFilter>>
                {
                    ObjectCreator = static () => new List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.ExcludeFilter>(),
                    SerializeHandler = ListExcludeFilterSerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateListInfo<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.ExcludeFilter>, global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.ExcludeFilter>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        // Writes null or an array of exclude filters, each element passed to
        // ExcludeFilterSerializeHandler in index order.
        private void ListExcludeFilterSerializeHandler(Utf8JsonWriter writer, List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.ExcludeFilter> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
            }
            else
            {
                writer.WriteStartArray();
                for (int i = 0; i < value.Count; i++)
                {
                    ExcludeFilterSerializeHandler(writer, value[i]);
                }
                writer.WriteEndArray();
            }
        }
        // Typed accessor for List<SpecificWorkflowSetting> metadata. It is looked up through
        // Options once, cast to the generic form and cached in the backing field.
        public JsonTypeInfo<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.SpecificWorkflowSetting>> ListSpecificWorkflowSetting
        {
            get => _ListSpecificWorkflowSetting ?? (_ListSpecificWorkflowSetting = (JsonTypeInfo<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.SpecificWorkflowSetting>>)Options.GetTypeInfo(typeof(List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.SpecificWorkflowSetting>)));
        }

        // Uses a converter for this list type when the options supply one. Otherwise reading
        // appends each JSON element to a new empty list, and writing uses
        // ListSpecificWorkflowSettingSerializeHandler.
        private JsonTypeInfo<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.SpecificWorkflowSetting>> Create_ListSpecificWorkflowSetting(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.SpecificWorkflowSetting>>(options, out JsonTypeInfo<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.SpecificWorkflowSetting>> jsonTypeInfo))
            {
                var collectionInfo = new JsonCollectionInfoValues<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.SpecificWorkflowSetting>>
                {
                    ObjectCreator = static () => new List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.SpecificWorkflowSetting>(),
                    SerializeHandler = ListSpecificWorkflowSettingSerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateListInfo<List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.SpecificWorkflowSetting>, global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.SpecificWorkflowSetting>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        // Writes per-workflow settings as a JSON array in list order. A null list becomes null,
        // and an empty list becomes [].
        private void ListSpecificWorkflowSettingSerializeHandler(Utf8JsonWriter writer, List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.SpecificWorkflowSetting> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
            }
            else
            {
                writer.WriteStartArray();
                for (int i = 0; i < value.Count; i++)
                {
                    SpecificWorkflowSettingSerializeHandler(writer, value[i]);
                }
                writer.WriteEndArray();
            }
        }
        // Typed accessor for List<ItemDto> metadata, resolved through Options on the first read
        // and cached for later reads.
        public JsonTypeInfo<List<global::Gallerel.Contracts.Agent.ApiCollection.ItemDto>> ListItemDto
        {
            get => _ListItemDto ?? (_ListItemDto = (JsonTypeInfo<List<global::Gallerel.Contracts.Agent.ApiCollection.ItemDto>>)Options.GetTypeInfo(typeof(List<global::Gallerel.Contracts.Agent.ApiCollection.ItemDto>)));
        }

        // Builds metadata for List<ItemDto> with the same precedence as the other lists: a
        // converter from the options first, and otherwise list metadata whose writer is
        // ListItemDtoSerializeHandler.
        private JsonTypeInfo<List<global::Gallerel.Contracts.Agent.ApiCollection.ItemDto>> Create_ListItemDto(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<List<global::Gallerel.Contracts.Agent.ApiCollection.ItemDto>>(options, out JsonTypeInfo<List<global::Gallerel.Contracts.Agent.ApiCollection.ItemDto>> jsonTypeInfo))
            {
                var collectionInfo = new JsonCollectionInfoValues<List<global::Gallerel.Contracts.Agent.ApiCollection.ItemDto>>
                {
                    ObjectCreator = static () => new List<global::Gallerel.Contracts.Agent.ApiCollection.ItemDto>(),
                    SerializeHandler = ListItemDtoSerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateListInfo<List<global::Gallerel.Contracts.Agent.ApiCollection.ItemDto>, global::Gallerel.Contracts.Agent.ApiCollection.ItemDto>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        // Unlike the other list handlers, this one sends each item through
        // JsonSerializer.Serialize with the ItemDto metadata rather than calling an element
        // handler directly. Each item is therefore written by whatever converter or handler that
        // metadata holds. Null and empty lists are treated as in the other handlers.
        private void ListItemDtoSerializeHandler(Utf8JsonWriter writer, List<global::Gallerel.Contracts.Agent.ApiCollection.ItemDto> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
            }
            else
            {
                writer.WriteStartArray();
                for (int i = 0; i < value.Count; i++)
                {
                    // Passing the typed ItemDto metadata avoids a runtime type lookup for each
                    // item. Every value goes to the same writer inside the array that is still
                    // open.
                    JsonSerializer.Serialize(writer, value[i], ItemDto);
                }
                writer.WriteEndArray();
            }
        }
        // Typed accessor for List<LinkDto> metadata. It is fetched from Options on the first read,
        // cast to the generic form and then served from the backing field.
        public JsonTypeInfo<List<global::Gallerel.Contracts.Agent.ApiCollection.LinkDto>> ListLinkDto
        {
            get => _ListLinkDto ?? (_ListLinkDto = (JsonTypeInfo<List<global::Gallerel.Contracts.Agent.ApiCollection.LinkDto>>)Options.GetTypeInfo(typeof(List<global::Gallerel.Contracts.Agent.ApiCollection.LinkDto>)));
        }

        // Builds metadata for List<LinkDto>. A converter in the options for this list type takes
        // over; otherwise reading fills a new empty list and writing uses
        // ListLinkDtoSerializeHandler.
        private JsonTypeInfo<List<global::Gallerel.Contracts.Agent.ApiCollection.LinkDto>> Create_ListLinkDto(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<List<global::Gallerel.Contracts.Agent.ApiCollection.LinkDto>>(options, out JsonTypeInfo<List<global::Gallerel.Contracts.Agent.ApiCollection.LinkDto>> jsonTypeInfo))
            {
                var collectionInfo = new JsonCollectionInfoValues<List<global::Gallerel.Contracts.Agent.ApiCollection.LinkDto>>
                {
                    ObjectCreator = static () => new List<global::Gallerel.Contracts.Agent.ApiCollection.LinkDto>(),
                    SerializeHandler = ListLinkDtoSerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateListInfo<List<global::Gallerel.Contracts.Agent.ApiCollection.LinkDto>, global::Gallerel.Contracts.Agent.ApiCollection.LinkDto>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        // Returns to the direct pattern, with LinkDtoSerializeHandler writing each link in list
        // order. A null list becomes null, and an empty list becomes [].
        private void ListLinkDtoSerializeHandler(Utf8JsonWriter writer, List<global::Gallerel.Contracts.Agent.ApiCollection.LinkDto> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
            }
            else
            {
                writer.WriteStartArray();
                for (int i = 0; i < value.Count; i++)
                {
                    LinkDtoSerializeHandler(writer, value[i]);
                }
                // Closing the array here balances the WriteStartArray above, whatever the element
                // count, including zero.
                writer.WriteEndArray();
            }
        }
    }
}
