using Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
  // Source Generation of Json Serializers
#pragma warning disable SYSLIB1223
  [JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Default)]
  // Models
  [JsonSerializable(typeof(DiagnosticSettingsDeleteModel))]
  [JsonSerializable(typeof(DiagnosticSettingsResourceDto))]
  [JsonSerializable(typeof(DiagnosticsSettingsEditModel))]
  [JsonSerializable(typeof(SubscriptionDTO))]
  [JsonSerializable(typeof(AzureApiResourceGroupResponse))]
  [JsonSerializable(typeof(AzureApiWorkflowResponse))]
  [JsonSerializable(typeof(AzureApiWebsiteResponse))]
  [JsonSerializable(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection))]
  [JsonSerializable(typeof(Gallerel.Libraries.Models.Generic.Mustache.Actions.Action))]
  [JsonSerializable(typeof(Gallerel.Libraries.Models.Generic.AutoFields.RemoteConfiguration))]
  [JsonSerializable(typeof(Gallerel.Libraries.Models.Generic.File.Transfer))]
  [JsonSerializable(typeof(Models.Settings.SettingsModel))]
  [JsonSerializable(typeof(Models.Settings.SettingsJsonModel))]
  [JsonSerializable(typeof(AzureApiLocationsResponse))]
  [JsonSerializable(typeof(LocationDto))]
  [JsonSerializable(typeof(AzureDiagnosticSettingsResourceResponse))]
  [JsonSerializable(typeof(AzureApiStandardWorkflowResponse))]
  [JsonSerializable(typeof(AzureApiBatchRequest))]

  // DTO
  [JsonSerializable(typeof(AppSettingsDTO))]
  [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source))]
  [JsonSerializable(typeof(ApiCollectionDto))]
  [JsonSerializable(typeof(WorkflowRunDTO))]
  [JsonSerializable(typeof(AzureApiWorkflowRunActionRepetitionResponse))]
  [JsonSerializable(typeof(BatchResponsesList))]
  [JsonSerializable(typeof(Models.DTO.EventHub.WorkflowRuntimeLog))]
  [JsonSerializable(typeof(Models.DTO.EventHub.EventHubRecords<Models.DTO.EventHub.WorkflowRuntimeLog>))]
  [JsonSerializable(typeof(List<Models.DTO.EventHub.WorkflowRuntimeLog>))]

  // Converter
  [JsonSerializable(typeof(JsonElement))]

  public partial class JsonContext : JsonSerializerContext
  {
  }
}
#pragma warning restore SYSLIB1223
