/*
 * Declares a source-generated serialization context: the System.Text.Json generator completes this
 * partial class with metadata for each listed type and for the types reachable through their
 * members. Callers pass the generated static Default instance, or one of its per-type properties,
 * to JsonSerializer. A type that is not listed and not reachable has no metadata here, so it
 * cannot be serialized through this context.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using Gallerel.Contracts.Agent.ApiCollection;
using Gallerel.Contracts.Agent.AutoFields;
using Gallerel.Contracts.Agent.Mustache;
using Gallerel.Contracts.Agent.Source;

namespace Gallerel.Agent.AzureLogicApps.Extensions.JSON_Serialization_Deserialization 
{
    // Default mode asks the generator for both metadata and fast-path serialization code where a
    // type allows it. Generic types must be listed in closed form, as with the event-stream
    // records of workflow runtime logs. JsonElement lets payloads of unknown shape be carried as
    // raw JSON.
    [JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Default)]
#pragma warning disable SYSLIB1220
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
    [JsonSerializable(typeof(System.Text.Json.JsonElement))]
    public partial class JsonContext : JsonSerializerContext
#pragma warning restore SYSLIB1220
    {
    }
}
