namespace Gallerel.Agent.AzureLogicApps.Extensions.JSON_Serialization_Deserialization
{
    using System.Buffers;
    using System.Collections.Generic;
    using System.Text.Json;
    using System.Text.Json.Nodes;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;
    using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
    using Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;
    using Gallerel.Agent.AzureLogicApps.Models.Settings;
    using Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup;
    using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
    using Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow;
    using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
    using Gallerel.Agent.Core.Models;
    using Gallerel.Contracts.Agent.ApiCollection;
    using Gallerel.Contracts.Agent.AutoFields;
    using Gallerel.Contracts.Agent.Mustache;
    using Gallerel.Contracts.Agent.Source;

    /// <summary>
    /// Source-generated JSON serialization context for Gallerel.Agent.AzureLogicApps
    /// </summary>
    [JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Default, PropertyNamingPolicy = JsonKnownNamingPolicy.Unspecified)]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.ViewModels.DiagnosticSettingsDeleteModel))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.DiagnosticSettingsResourceDto))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.ViewModels.DiagnosticsSettingsEditModel))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.SubscriptionDTO))]
    [JsonSerializable(typeof(Gallerel.Contracts.Agent.Source.SourceDto))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiResourceGroupResponse))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiWorkflowResponse))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiWebsiteResponse))]
    [JsonSerializable(typeof(Gallerel.Contracts.Agent.ApiCollection.ApiCollectionDto))]
    [JsonSerializable(typeof(Gallerel.Contracts.Agent.Mustache.ActionDto))]
    [JsonSerializable(typeof(Gallerel.Contracts.Agent.AutoFields.RemoteConfigurationDto))]
    [JsonSerializable(typeof(Transfer))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Settings.SettingsModel))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiLocationsResponse))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.LocationDto))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureDiagnosticSettingsResourceResponse))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiStandardWorkflowResponse))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiBatchRequest))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AppSettingsDTO))]
    [JsonSerializable(typeof(Gallerel.Contracts.Agent.ApiCollection.ApiCollectionDto))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.WorkflowRunDTO))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiWorkflowRunActionRepetitionResponse))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.BatchResponsesList))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub.WorkflowRuntimeLog))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub.EventHubRecords<Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub.WorkflowRuntimeLog>))]
    [JsonSerializable(typeof(List<Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub.WorkflowRuntimeLog>))]
    [JsonSerializable(typeof(JsonElement))]
    public partial class JsonContext : JsonSerializerContext
    {
    }
}
