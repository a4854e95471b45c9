/*
 * Declares a System.Text.Json source-generated serializer context whose attributes list every type
 * converted to or from JSON, so the generator writes their metadata at build time instead of
 * reflecting at runtime. Callers reach each type through the generated properties on
 * JsonContext.Default.
 */
using System.Text.Json.Serialization;

using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using Gallerel.Agent.Core.Constants;
using Gallerel.Agent.Core.Models;
using Gallerel.Contracts.Agent.ApiCollection;
using Gallerel.Contracts.Agent.AutoFields;
using Gallerel.Contracts.Agent.Extensions;
using Gallerel.Contracts.Agent.Mustache;
using Gallerel.Contracts.Agent.Source;

namespace Gallerel.Agent.AzureLogicApps.Extensions.JSON_Serialization_Deserialization;

// Property names are written exactly as declared in C#, with no camel-casing, so JSON keys must
// match the C# casing. Default mode generates both metadata and fast-path serializers. Generic
// types need each closed form listed, as with EventHubRecords of WorkflowRuntimeLog and List of
// WorkflowRuntimeLog, and JsonElement lets untyped JSON pass through this context.
[JsonSourceGenerationOptions(
    PropertyNamingPolicy        = JsonKnownNamingPolicy.Unspecified,
    GenerationMode              = JsonSourceGenerationMode.Default)]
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
[JsonSerializable (typeof (System.Text.Json.JsonElement))]
public partial class JsonContext : System.Text.Json.Serialization.JsonSerializerContext
{
}
