/*
 * Declares a System.Text.Json source-generation context that the generator fills in at compile
 * time. Each JsonSerializable attribute asks it to emit type metadata for one listed type, and for
 * the types that type reaches. Callers pass this context, or one of its generated type-info
 * properties, to JsonSerializer so that serialization can run without runtime reflection.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub;
using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection;
using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;

namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization;
// Default mode generates both metadata and fast-path serialization code. Generic types must be
// listed as closed types, as with the EventHubRecords and List entries. GetTypeInfo on this
// context returns null for a type the generator never reached, so a new DTO has to be added here
// before it is serialized through the context.
[JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Default)]
[JsonSerializable(typeof(DiagnosticSettingsDeleteModel))]
[JsonSerializable(typeof(DiagnosticSettingsResourceDto))]
[JsonSerializable(typeof(DiagnosticsSettingsEditModel))]
[JsonSerializable(typeof(SubscriptionDTO))]
[JsonSerializable(typeof(Source))]
[JsonSerializable(typeof(AzureApiResourceGroupResponse))]
[JsonSerializable(typeof(AzureApiWorkflowResponse))]
[JsonSerializable(typeof(AzureApiWebsiteResponse))]
[JsonSerializable(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection))]
[JsonSerializable(typeof(Gallerel.Libraries.Models.Generic.Mustache.Actions.Action))]
[JsonSerializable(typeof(Gallerel.Libraries.Models.Generic.AutoFields.RemoteConfiguration))]
[JsonSerializable(typeof(Gallerel.Libraries.Models.Generic.File.Transfer))]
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
[JsonSerializable(typeof(JsonElement))]
public partial class JsonContext : JsonSerializerContext { }
