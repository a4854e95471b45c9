/*
 * Gives the agent a System.Text.Json serialization context whose metadata for every listed type,
 * and every type reachable through their members, is generated at build time rather than found by
 * reflection at run time. Callers pass its generated JsonTypeInfo properties, such as
 * JsonContext.Default followed by a type name, to JsonSerializer. A type must be listed here, or
 * reachable from one that is, before this context can read or write it.
 */
namespace Gallerel.Agent.AzureLogicApps.Extensions.JSON_Serialization_Deserialization
{
    using global::System.Text.Json.Serialization;

    // Default generation mode emits both metadata and fast-path serialization code, and the
    // unspecified naming policy keeps C# property names exactly as declared unless a property
    // carries its own JsonPropertyName. Generic types are listed as closed constructions, so
    // EventHubRecords and List are generated only for WorkflowRuntimeLog. JsonElement lets callers
    // carry JSON whose shape no model describes.
    [JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Default, PropertyNamingPolicy = JsonKnownNamingPolicy.Unspecified)]
    [JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.ViewModels.DiagnosticSettingsDeleteModel))]
    [JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.DiagnosticSettingsResourceDto))]
    [JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.ViewModels.DiagnosticsSettingsEditModel))]
    [JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.SubscriptionDTO))]
    [JsonSerializable(typeof(global::Gallerel.Contracts.Agent.Source.SourceDto))]
    [JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiResourceGroupResponse))]
    [JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiWorkflowResponse))]
    [JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiWebsiteResponse))]
    [JsonSerializable(typeof(global::Gallerel.Contracts.Agent.ApiCollection.ApiCollectionDto))]
    [JsonSerializable(typeof(global::Gallerel.Contracts.Agent.Mustache.ActionDto))]
    [JsonSerializable(typeof(global::Gallerel.Contracts.Agent.AutoFields.RemoteConfigurationDto))]
    [JsonSerializable(typeof(Transfer))]
    [JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.SettingsModel))]
    [JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiLocationsResponse))]
    [JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.LocationDto))]
    [JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureDiagnosticSettingsResourceResponse))]
    [JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiStandardWorkflowResponse))]
    [JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiBatchRequest))]
    [JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AppSettingsDTO))]
    [JsonSerializable(typeof(global::Gallerel.Contracts.Agent.ApiCollection.ApiCollectionDto))]
    [JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.WorkflowRunDTO))]
    [JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiWorkflowRunActionRepetitionResponse))]
    [JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.BatchResponsesList))]
    [JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub.WorkflowRuntimeLog))]
    [JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub.EventHubRecords<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub.WorkflowRuntimeLog>))]
    [JsonSerializable(typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub.WorkflowRuntimeLog>))]
    [JsonSerializable(typeof(global::System.Text.Json.JsonElement))]
    public partial class JsonContext : JsonSerializerContext
    {
    }
}
