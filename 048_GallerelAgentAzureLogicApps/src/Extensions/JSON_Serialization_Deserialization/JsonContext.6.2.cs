#if (!NET9_0)
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
#endif

using Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using Gallerel.Contracts.Agent.ApiCollection;
using Gallerel.Contracts.Agent.AutoFields;
using Gallerel.Contracts.Agent.Mustache;
using Gallerel.Contracts.Agent.Source;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Extensions.JSON_Serialization_Deserialization
{
    [JsonSourceGenerationOptions(
      GenerationMode = JsonSourceGenerationMode.Default,
      PropertyNamingPolicy = JsonKnownNamingPolicy.Unspecified)]

    // -- Agent internal classes for Controllers
    [JsonSerializable(typeof(DiagnosticSettingsDeleteModel))]
    [JsonSerializable(typeof(DiagnosticSettingsResourceDto))]
    [JsonSerializable(typeof(DiagnosticsSettingsEditModel))]
    [JsonSerializable(typeof(SubscriptionDTO))]
    [JsonSerializable(typeof(SourceDto))]

    // -- Azure classes    
    [JsonSerializable(typeof(AzureApiResourceGroupResponse))]
    // Workflows
    [JsonSerializable(typeof(AzureApiWorkflowResponse))]
    // Azure logicApps/standard
    [JsonSerializable(typeof(AzureApiWebsiteResponse))]

    // -- Plugin Shared library classes
    [JsonSerializable(typeof(ApiCollectionDto))]
    [JsonSerializable(typeof(ActionDto))]
    [JsonSerializable(typeof(RemoteConfigurationDto))]

    // -- Plugin classes
    [JsonSerializable(typeof(Transfer))]
    [JsonSerializable(typeof(SettingsModel))]

    [JsonSerializable(typeof(AzureApiLocationsResponse))]
    [JsonSerializable(typeof(LocationDto))]

    // -- Azure classes
    [JsonSerializable(typeof(AzureDiagnosticSettingsResourceResponse))]
    // -- LogicApps/standard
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
    [JsonSerializable(typeof(System.Text.Json.JsonElement))]
    public partial class JsonContext : JsonSerializerContext
    {
    }
}
