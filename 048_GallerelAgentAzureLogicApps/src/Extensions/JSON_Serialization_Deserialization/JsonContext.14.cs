/*
 * Declares a System.Text.Json source-generated context whose build-time generator emits typed
 * serialization metadata for each listed type and for the property types reachable from them.
 * Callers pass a property of this context, such as JsonContext.Default, to the serializer instead
 * of relying on reflection. A shape that is neither listed nor reachable from a listed type has no
 * generated metadata, so serializing it through this context fails at runtime.
 */
using System.Text.Json.Serialization;

using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;

namespace Gallerel.Agent.AzureLogicApps.Extensions.JSON_Serialization_Deserialization;

// Unspecified naming keeps the C# property names as declared on the wire, with no camel-casing.
// Default mode generates both metadata and fast-path writers. Closed generic types such as
// List<WorkflowRuntimeLog> are named explicitly. JsonElement allows untyped payloads to be read.
[JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Default, PropertyNamingPolicy = JsonKnownNamingPolicy.Unspecified)]
[JsonSerializable(typeof(DiagnosticSettingsDeleteModel))]
[JsonSerializable(typeof(DiagnosticSettingsResourceDto))]
[JsonSerializable(typeof(DiagnosticsSettingsEditModel))]
[JsonSerializable(typeof(SubscriptionDTO))]
[JsonSerializable(typeof(Gallerel.Contracts.Agent.Source.SourceDto))]
[JsonSerializable(typeof(AzureApiResourceGroupResponse))]
[JsonSerializable(typeof(AzureApiWorkflowResponse))]
[JsonSerializable(typeof(AzureApiWebsiteResponse))]
[JsonSerializable(typeof(Gallerel.Contracts.Agent.ApiCollection.ApiCollectionDto))]
[JsonSerializable(typeof(Gallerel.Contracts.Agent.Mustache.ActionDto))]
[JsonSerializable(typeof(Gallerel.Contracts.Agent.AutoFields.RemoteConfigurationDto))]
[JsonSerializable(typeof(Transfer))]
[JsonSerializable(typeof(SettingsModel))]
[JsonSerializable(typeof(AzureApiLocationsResponse))]
[JsonSerializable(typeof(LocationDto))]
[JsonSerializable(typeof(AzureDiagnosticSettingsResourceResponse))]
[JsonSerializable(typeof(AzureApiStandardWorkflowResponse))]
[JsonSerializable(typeof(AzureApiBatchRequest))]
[JsonSerializable(typeof(AppSettingsDTO))]
[JsonSerializable(typeof(Gallerel.Contracts.Agent.ApiCollection.ApiCollectionDto))]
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
