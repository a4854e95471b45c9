/*
 * Declares a System.Text.Json source-generated serializer context for the agent's Azure API
 * responses, batch requests, settings, workflow DTOs and Event Hub log records. The source
 * generator fills in the partial class with compile-time metadata for each listed type, so callers
 * can pass this context to the serializer instead of relying on reflection.
 */
using System.Text.Json.Serialization;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using Gallerel.Agent.Core.Extensions.Serialization;
using Gallerel.Contracts;
using Gallerel.Contracts.Agent.ApiCollection;
using Gallerel.Contracts.Agent.AutoFields;
using Gallerel.Contracts.Agent.Mustache;
using Gallerel.Contracts.Agent.Source;

#pragma warning disable SYSLIB1034

namespace Gallerel.Agent.AzureLogicApps.Extensions.JSON_Serialization_Deserialization;

// Default mode generates both metadata and fast-path serialization code. An unspecified naming
// policy keeps property names as declared unless attributes override them. Each type must be
// listed to be handled, including closed generics such as EventHubRecords<WorkflowRuntimeLog>.
// JsonElement is listed so loosely shaped JSON can also be read.
[JsonSourceGenerationOptions(
    GenerationMode = JsonSourceGenerationMode.Default, PropertyNamingPolicy = JsonKnownNamingPolicy.Unspecified)]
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
public partial class JsonContext : JsonSerializerContext;
