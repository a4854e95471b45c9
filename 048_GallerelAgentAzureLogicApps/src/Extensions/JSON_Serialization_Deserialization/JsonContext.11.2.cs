/*
 * Declares a System.Text.Json source-generated serializer context for the agent's Azure management
 * API responses and requests, diagnostic-settings models, subscription and app-settings data, API
 * collections and Event Hub workflow runtime logs. The class is partial and empty because the
 * System.Text.Json source generator fills in the other half at compile time, with type metadata
 * for each type named in the attributes. Callers get that metadata through the generated per-type
 * properties. A type that is not listed here has no metadata in this context and can't be
 * serialized through it.
 */
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Contracts.Agent.Source;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Contracts.Agent.ApiCollection;
using Gallerel.Contracts.Agent.Mustache;
using Gallerel.Contracts.Agent.AutoFields;
using Gallerel.Agent.AzureLogicApps.Api.Controllers;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Contracts.Agent.ApiCollection;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Extensions.JSON_Serialization_Deserialization
{
    // With GenerationMode Default, the generator emits both metadata and fast-path serialization
    // code where the type allows it. With naming policy Unspecified, JSON names match the C#
    // property names unless an attribute overrides them. Closed generic types such as
    // EventHubRecords<WorkflowRuntimeLog> and List<WorkflowRuntimeLog> have to be listed on their
    // own. JsonElement lets payloads of unknown shape pass through without a model.
    [JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Default, PropertyNamingPolicy = JsonKnownNamingPolicy.Unspecified)]
    [JsonSerializable(typeof(DiagnosticSettingsDeleteModel))]
    [JsonSerializable(typeof(DiagnosticSettingsResourceDto))]
    [JsonSerializable(typeof(DiagnosticsSettingsEditModel))]
    [JsonSerializable(typeof(SubscriptionDTO))]
    [JsonSerializable(typeof(SourceDto))]
    [JsonSerializable(typeof(AzureApiResourceGroupResponse))]
    [JsonSerializable(typeof(AzureApiWorkflowResponse))]
    [JsonSerializable(typeof(AzureApiWebsiteResponse))]
    [JsonSerializable(typeof(ApiCollectionDto))]
    [JsonSerializable(typeof(ActionDto))]
    [JsonSerializable(typeof(RemoteConfigurationDto))]
    [JsonSerializable(typeof(Transfer))]
    [JsonSerializable(typeof(SettingsModel))]
    [JsonSerializable(typeof(AzureApiLocationsResponse))]
    [JsonSerializable(typeof(LocationDto))]
    [JsonSerializable(typeof(AzureDiagnosticSettingsResourceResponse))]
    [JsonSerializable(typeof(AzureApiStandardWorkflowResponse))]
    [JsonSerializable(typeof(AzureApiBatchRequest))]
    [JsonSerializable(typeof(AppSettingsDTO))]
    [JsonSerializable(typeof(ApiCollectionDto))]
    [JsonSerializable(typeof(WorkflowRunDTO))]
    [JsonSerializable(typeof(AzureApiWorkflowRunActionRepetitionResponse))]
    [JsonSerializable(typeof(BatchResponsesList))]
    [JsonSerializable(typeof(WorkflowRuntimeLog))]
    [JsonSerializable(typeof(EventHubRecords<WorkflowRuntimeLog>))]
    [JsonSerializable(typeof(List<WorkflowRuntimeLog>))]
    [JsonSerializable(typeof(JsonElement))]
    public partial class JsonContext : JsonSerializerContext
    {
    }
}
