using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using Gallerel.Contracts.Agent.ApiCollection;
using Gallerel.Contracts.Agent.AutoFields;
using Gallerel.Contracts.Agent.Mustache;
using Gallerel.Contracts.Agent.Source;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Extensions.JSON_Serialization_Deserialization
{
    /// <summary>
    /// JSON context for serializing/deserializing objects.
    /// </summary>
    [JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Default)]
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
    public partial class JsonContext : JsonSerializerContext { }
}
