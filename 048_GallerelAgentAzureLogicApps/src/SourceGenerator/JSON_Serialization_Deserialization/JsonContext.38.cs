using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;

#nullable disable annotations

namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization;

/// <summary>
/// Source generated JSON serialization context for Gallerel.Agent.AzureLogicApps.
/// This context provides compile-time generated serialization code for multiple types.
/// </summary>
[JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Default,
  PropertyNamingPolicy = JsonKnownNamingPolicy.Unspecified)]
[JsonSerializable(typeof(DiagnosticSettingsDeleteModel))]
[JsonSerializable(typeof(DiagnosticSettingsResourceDto))]
[JsonSerializable(typeof(DiagnosticsSettingsEditModel))]
[JsonSerializable(typeof(SubscriptionDTO))]
[JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source))]
[JsonSerializable(typeof(AzureApiResourceGroupResponse))]
[JsonSerializable(typeof(AzureApiWorkflowResponse))]
[JsonSerializable(typeof(AzureApiWebsiteResponse))]
[JsonSerializable(typeof(ApiCollection))]
[JsonSerializable(typeof(Gallerel.Libraries.Models.Generic.Mustache.Actions.Action))]
[JsonSerializable(typeof(RemoteConfiguration))]
[JsonSerializable(typeof(Transfer))]
[JsonSerializable(typeof(SettingsModel))]
[JsonSerializable(typeof(SettingsJsonModel))]
[JsonSerializable(typeof(AzureApiLocationsResponse))]
[JsonSerializable(typeof(LocationDto))]
[JsonSerializable(typeof(AzureDiagnosticSettingsResourceResponse))]
[JsonSerializable(typeof(AzureApiStandardWorkflowResponse))]
[JsonSerializable(typeof(AzureApiBatchRequest))]
[JsonSerializable(typeof(AppSettingsDTO))]
[JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.ApiCollectionDto))]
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
