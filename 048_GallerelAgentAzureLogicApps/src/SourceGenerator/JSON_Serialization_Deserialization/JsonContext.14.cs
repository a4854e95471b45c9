namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
    using System.Collections.Generic;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
    using Gallerel.Libraries.Models.Generic.AutoFields;
    using Gallerel.Libraries.Models.Generic.File;
    using Gallerel.Libraries.Models.Generic.Mustache.Actions;
    using Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi;
    using Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub;
    using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection;
    using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos;
    using Gallerel.Agent.AzureLogicApps.Models.Settings;
    using Gallerel.Agent.AzureLogicApps.Models.ViewModels;

    /// <summary>
    /// Source Generator Context class handling our JSON Serialization and Deserialization for DTOs etc.
    /// Hopefully, resulting in lower memory footprint overall.
    /// </summary>
    [JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Default)]

    // View Models
    [JsonSerializable(typeof(DiagnosticSettingsDeleteModel))]
    [JsonSerializable(typeof(DiagnosticsSettingsEditModel))]

    // API: Azure API - DTOs
    [JsonSerializable(typeof(AzureApiBatchRequest))]
    [JsonSerializable(typeof(AzureApiWorkflowResponse))]
    [JsonSerializable(typeof(AzureApiWorkflowRunActionRepetitionResponse))]
    [JsonSerializable(typeof(AzureDiagnosticSettingsResourceResponse))]
    [JsonSerializable(typeof(AzureApiResourceGroupResponse))]
    [JsonSerializable(typeof(AzureApiStandardWorkflowResponse))]
    [JsonSerializable(typeof(AzureApiWebsiteResponse))]
    [JsonSerializable(typeof(BatchResponsesList))]
    [JsonSerializable(typeof(DiagnosticSettingsResourceDto))]
    [JsonSerializable(typeof(AppSettingsDTO))]
    [JsonSerializable(typeof(SubscriptionDTO))]
    [JsonSerializable(typeof(WorkflowRunDTO))]

    // API: Event Hub Log
    [JsonSerializable(typeof(WorkflowRuntimeLog))]
    [JsonSerializable(typeof(EventHubRecords<WorkflowRuntimeLog>))]
    [JsonSerializable(typeof(List<WorkflowRuntimeLog>))]
    [JsonSerializable(typeof(JsonElement))]

    // API: Gallerel.Agent or VALRITO.BizTalk.Gallerel.Agent.RecoverableInterchange
    [JsonSerializable(typeof(ApiCollection))]
    [JsonSerializable(typeof(Action))]
    [JsonSerializable(typeof(RemoteConfiguration))]
    [JsonSerializable(typeof(Transfer))]
    [JsonSerializable(typeof(ApiCollectionDto))]
    [JsonSerializable(typeof(Source))]

    // Settings.
    [JsonSerializable(typeof(SettingsModel))]
    [JsonSerializable(typeof(SettingsJsonModel))]

    // msgBox Context - re-used code
    [JsonSerializable(typeof(AzureApiLocationsResponse))]
    [JsonSerializable(typeof(LocationDto))]


    public partial class JsonContext : JsonSerializerContext
    {
    }
}
