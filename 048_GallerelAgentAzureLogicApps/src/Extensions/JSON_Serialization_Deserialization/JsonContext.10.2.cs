#pragma warning disable CS1591
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Contracts.Agent.Source;
using Gallerel.Contracts.Agent.ApiCollection;
using Gallerel.Contracts.Agent.Mustache;
using Gallerel.Contracts.Agent.AutoFields;

namespace Gallerel.Agent.AzureLogicApps.Extensions.JSON_Serialization_Deserialization;

using System.Collections.Generic;
using System.Text.Json.Serialization;

// Document for AOT:ish: https://learn.microsoft.com/en-us/dotnet/standard/serialization/system-text-json/source-generation

// Adding a model class? Remember to add it below!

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
[JsonSerializable(typeof(Models.Dtos.EventHub.WorkflowRuntimeLog))]
[JsonSerializable(typeof(Models.Dtos.EventHub.EventHubRecords<Models.Dtos.EventHub.WorkflowRuntimeLog>))]
[JsonSerializable(typeof(List<Models.Dtos.EventHub.WorkflowRuntimeLog>))]
[JsonSerializable(typeof(System.Text.Json.JsonElement))]

public partial class JsonContext : JsonSerializerContext { }
#pragma warning restore CS1591
