/*
 * Declares a System.Text.Json source-generated serialization context for the agent's Azure API
 * responses, Event Hub records, settings and collection DTOs. The compiler fills in the partial
 * JsonContext class with typed metadata for each listed type. Callers pass the context or one of
 * its generated type-info properties to JsonSerializer in place of reflection-based serialization.
 * A type missing from the attribute list has no generated metadata here.
 */
namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
  using Swashbuckle.AspNetCore.SwaggerGen;

  using Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi;
  using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection;
  using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos;
  using Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub;
  using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
  using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
  using System.Collections.Generic;
  using Gallerel.Agent.AzureLogicApps.Models.Settings;
  using Gallerel.Libraries.Models.Generic.Mustache.Actions;
  using Gallerel.Libraries.Models.Generic.AutoFields;
  using Gallerel.Libraries.Models.Generic.File;
  using System.Text.Json.Serialization;

  // Default mode generates both metadata and fast-path serialization where the type allows it. An
  // unspecified naming policy leaves property names as declared unless a type sets its own names.
  // Closed generics such as EventHubRecords<WorkflowRuntimeLog> and List<WorkflowRuntimeLog> are
  // listed on their own because each constructed type needs its own entry, and JsonElement lets
  // untyped JSON fragments pass through.
  [JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Default, PropertyNamingPolicy = JsonKnownNamingPolicy.Unspecified)]
  [JsonSerializable(typeof(DiagnosticSettingsDeleteModel))]
  [JsonSerializable(typeof(DiagnosticSettingsResourceDto))]
  [JsonSerializable(typeof(DiagnosticsSettingsEditModel))]
  [JsonSerializable(typeof(SubscriptionDTO))]
  [JsonSerializable(typeof(Source))]
  [JsonSerializable(typeof(AzureApiResourceGroupResponse))]
  [JsonSerializable(typeof(AzureApiWorkflowResponse))]
  [JsonSerializable(typeof(AzureApiWebsiteResponse))]
  [JsonSerializable(typeof(ApiCollection))]
  [JsonSerializable(typeof(Action))]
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
