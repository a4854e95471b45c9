#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member

using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection;

using SourceDtos = Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos;

namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
    /// <summary>
    /// JSON context for deserializing and serializing JSON.
    /// </summary>
    [JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Default, PropertyNamingPolicy = JsonKnownNamingPolicy.Unspecified)]
    [JsonSerializable(typeof(Models.ViewModels.DiagnosticSettingsDeleteModel))]
    [JsonSerializable(typeof(Models.DTO.AzureApi.DiagnosticSettingsResourceDto))]
    [JsonSerializable(typeof(Models.ViewModels.DiagnosticsSettingsEditModel))]
    [JsonSerializable(typeof(Models.DTO.AzureApi.SubscriptionDTO))]
    [JsonSerializable(typeof(SourceDtos.Source))]
    [JsonSerializable(typeof(Models.DTO.AzureApi.AzureApiResourceGroupResponse))]
    [JsonSerializable(typeof(Models.DTO.AzureApi.AzureApiWorkflowResponse))]
    [JsonSerializable(typeof(Models.DTO.AzureApi.AzureApiWebsiteResponse))]
    [JsonSerializable(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection))]
    [JsonSerializable(typeof(Gallerel.Libraries.Models.Generic.Mustache.Actions.Action))]
    [JsonSerializable(typeof(Gallerel.Libraries.Models.Generic.AutoFields.RemoteConfiguration))]
    [JsonSerializable(typeof(Gallerel.Libraries.Models.Generic.File.Transfer))]
    [JsonSerializable(typeof(Models.Settings.SettingsModel))]
    [JsonSerializable(typeof(Models.Settings.SettingsJsonModel))]
    [JsonSerializable(typeof(Models.DTO.AzureApi.AzureApiLocationsResponse))]
    [JsonSerializable(typeof(Models.DTO.AzureApi.LocationDto))]
    [JsonSerializable(typeof(Models.DTO.AzureApi.AzureDiagnosticSettingsResourceResponse))]
    [JsonSerializable(typeof(Models.DTO.AzureApi.AzureApiStandardWorkflowResponse))]
    [JsonSerializable(typeof(Models.DTO.AzureApi.AzureApiBatchRequest))]
    [JsonSerializable(typeof(Models.DTO.AzureApi.AppSettingsDTO))]
    [JsonSerializable(typeof(ApiCollectionDto))]
    [JsonSerializable(typeof(Models.DTO.AzureApi.WorkflowRunDTO))]
    [JsonSerializable(typeof(Models.DTO.AzureApi.AzureApiWorkflowRunActionRepetitionResponse))]
    [JsonSerializable(typeof(Models.DTO.AzureApi.BatchResponsesList))]
    [JsonSerializable(typeof(Models.DTO.EventHub.WorkflowRuntimeLog))]
    [JsonSerializable(typeof(Models.DTO.EventHub.EventHubRecords<Models.DTO.EventHub.WorkflowRuntimeLog>))]
    [JsonSerializable(typeof(List<Models.DTO.EventHub.WorkflowRuntimeLog>))]
    [JsonSerializable(typeof(JsonElement))]
    public partial class JsonContext : JsonSerializerContext { }
}
