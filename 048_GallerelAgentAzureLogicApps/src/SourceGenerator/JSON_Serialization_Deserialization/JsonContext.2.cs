/*
 * Declares a System.Text.Json source-generation context. Each JsonSerializable attribute makes the
 * compile-time generator emit serialization metadata for that type, so JSON reading and writing of
 * the agent's Azure API responses, settings, collection DTOs and Event Hub log records can run
 * without reflection. The class body is empty because the generator supplies the implementation in
 * its partial half. Callers pass the generated type info, such as JsonContext.Default for a listed
 * type, to JsonSerializer.
 */
#pragma warning disable CS8669 // Warning suppressed to su
#pragma warning disable CA1861 // Warning suppressed to su

using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

#pragma warning disable SYSLIB1220 // Warning suppressed to su
#pragma warning disable CS8669 // Warning suppressed to su

namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization;

// GenerationMode Default asks for both metadata and fast-path serialization code. Only types
// reachable from this list are supported, so a new DTO needs its own entry. Closed generic types
// such as EventHubRecords<WorkflowRuntimeLog> and List<WorkflowRuntimeLog> must each be listed
// explicitly. JsonElement covers untyped payloads.
[JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Default)]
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
