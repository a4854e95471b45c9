using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using Gallerel.Contracts.Agent.ApiCollection;
using Gallerel.Contracts.Agent.AutoFields;
using Gallerel.Contracts.Agent.Mustache;
using Gallerel.Contracts.Agent.Source;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Extensions.JSON_Serialization_Deserialization;

/// <summary>
/// Source generation mode supports all Json serialization <see cref="JsonContext.GeneratedSerializerOptions"/> configuration.
/// </summary>
[JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Default)]
// ViewModels
[JsonSerializable(typeof(DiagnosticSettingsDeleteModel))]
[JsonSerializable(typeof(DiagnosticsSettingsEditModel))]
// DTOs
// Azure API
[JsonSerializable(typeof(AzureApiBatchRequest))]
[JsonSerializable(typeof(AzureApiResourceGroupResponse))]
[JsonSerializable(typeof(AzureApiStandardWorkflowResponse))]
[JsonSerializable(typeof(AzureApiWebsiteResponse))]
[JsonSerializable(typeof(AzureApiWorkflowResponse))]
[JsonSerializable(typeof(AzureApiWorkflowRunActionRepetitionResponse))]
[JsonSerializable(typeof(AzureDiagnosticSettingsResourceResponse))]
[JsonSerializable(typeof(AppSettingsDTO))]
[JsonSerializable(typeof(WorkflowRunDTO))]
[JsonSerializable(typeof(DiagnosticSettingsResourceDto))]
[JsonSerializable(typeof(Gallerel.Contracts.Agent.ApiCollection.ApiCollectionDto))]
[JsonSerializable(typeof(Gallerel.Contracts.Agent.Source.SourceDto))]
[JsonSerializable(typeof(AzureApiLocationsResponse))]
[JsonSerializable(typeof(LocationDto))]
[JsonSerializable(typeof(SubscriptionDTO))]
[JsonSerializable(typeof(BatchResponsesList))]
// Event Hub
[JsonSerializable(typeof(WorkflowRuntimeLog))]
[JsonSerializable(typeof(EventHubRecords<WorkflowRuntimeLog>))]
[JsonSerializable(typeof(List<WorkflowRuntimeLog>))]
[JsonSerializable(typeof(JsonElement))]
// Configuration Auto Fields
[JsonSerializable(typeof(RemoteConfigurationDto))]
// Mustache Template Action Configuration
[JsonSerializable(typeof(ActionDto))]
// List Of Files In Form
[JsonSerializable(typeof(Transfer))]
// Settings
[JsonSerializable(typeof(SettingsModel))]
public partial class JsonContext : JsonSerializerContext
{
}
