/*
 * Declares a compile-time System.Text.Json serializer context for the agent's models: Event Hub
 * workflow logs, app settings, API collection and transfer DTOs, settings and view models, and
 * Azure management API responses and batch requests. The source generator reads each
 * JsonSerializable attribute and emits a partial JsonContext with per-type metadata, so calls that
 * pass this context do not need runtime reflection. The generator also covers types reachable
 * through registered types' properties. A type outside that set cannot be handled through this
 * context. The JsonElement entry lets raw JSON be parsed or written without a typed model.
 */
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub;
using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection;
using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
    // Default mode makes the generator emit both metadata and fast-path serialization code. An
    // unspecified naming policy keeps property names exactly as declared, so a property such as
    // ResourceGroup stays "ResourceGroup" unless a JsonPropertyName attribute overrides it. Each
    // closed generic, such as EventHubRecords<WorkflowRuntimeLog>, is listed explicitly because it
    // needs its own root entry.
    [JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Default,
        PropertyNamingPolicy = JsonKnownNamingPolicy.Unspecified)]

    // ---------------------------
    // WorkflowRuntimeLog - VIA EventHub
    // ---------------------------

    [JsonSerializable(typeof(WorkflowRuntimeLog))]
    [JsonSerializable(typeof(EventHubRecords<WorkflowRuntimeLog>))]
    [JsonSerializable(typeof(List<WorkflowRuntimeLog>))]

    // ---------------------------
    // AppSettings
    // ---------------------------

    [JsonSerializable(typeof(AppSettingsDTO))]

    // ---------------------------
    // Api Collection
    // ---------------------------
    
    [JsonSerializable(typeof(ApiCollection))]
    [JsonSerializable(typeof(ApiCollectionDto))]

    [JsonSerializable(typeof(Source))]

    [JsonSerializable(typeof(Action))]

    [JsonSerializable(typeof(RemoteConfiguration))]

    [JsonSerializable(typeof(Transfer))]

    // ---------------------------
    // Settings
    // ---------------------------

    [JsonSerializable(typeof(SettingsModel))]
    [JsonSerializable(typeof(SettingsJsonModel))]

    // ---------------------------
    // ViewModels
    // ---------------------------

    [JsonSerializable(typeof(DiagnosticSettingsDeleteModel))]
    [JsonSerializable(typeof(DiagnosticsSettingsEditModel))]

    // ---------------------------
    // AZURE Specific
    // ---------------------------

    [JsonSerializable(typeof(SubscriptionDTO))]
    [JsonSerializable(typeof(AzureApiResourceGroupResponse))]
    [JsonSerializable(typeof(AzureApiWorkflowResponse))]
    [JsonSerializable(typeof(AzureApiStandardWorkflowResponse))]
    [JsonSerializable(typeof(AzureApiWebsiteResponse))]
    [JsonSerializable(typeof(AzureApiLocationsResponse))]
    [JsonSerializable(typeof(LocationDto))]
    [JsonSerializable(typeof(AzureDiagnosticSettingsResourceResponse))]
    [JsonSerializable(typeof(DiagnosticSettingsResourceDto))]
    [JsonSerializable(typeof(AzureApiBatchRequest))]

    [JsonSerializable(typeof(WorkflowRunDTO))]
    [JsonSerializable(typeof(AzureApiWorkflowRunActionRepetitionResponse))]
    [JsonSerializable(typeof(BatchResponsesList))]
    // ---------------------------

    [JsonSerializable(typeof(JsonElement))]

    public partial class JsonContext : JsonSerializerContext
    {
    }
}
