/*
 * Declares a compile-time System.Text.Json serializer context for the agent's Azure API, Event
 * Hub, settings and contract models. The source generator completes this partial class with type
 * metadata that callers pass to JsonSerializer instead of relying on reflection.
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
  // Default mode asks the generator for both metadata and fast-path serialization code. Each
  // listed type, and each type reachable through its properties, gets a generated JsonTypeInfo
  // property on JsonContext.Default. Generic types are registered only as the closed forms listed
  // here, so EventHubRecords and List are covered for WorkflowRuntimeLog and for no other element
  // type. Registering JsonElement lets arbitrary JSON be read through this context.
  [JsonSourceGenerationOptions(
  GenerationMode = JsonSourceGenerationMode.Default)]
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
  {

  }
}
