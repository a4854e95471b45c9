/*
 * Declares a source-generated System.Text.Json context that holds compile-time metadata for the
 * agent's cloud API responses, batch requests, diagnostic-setting models, remote configuration,
 * settings and event-stream runtime log records. Serializer calls that pass this context's type
 * info skip reflection-based metadata discovery. The generator fills in the partial class. Only
 * listed types, including each closed generic such as the records wrapper over runtime logs, are
 * covered; other types get no metadata from it.
 */
using System.Text.Json.Serialization;
using Gallerel.Libraries.Models.Generic.File;

namespace Gallerel.Agent.AzureLogicApps.Extensions.JSON_Serialization_Deserialization;

// Default mode asks the generator for both metadata and fast-path serialization code. An
// unspecified naming policy keeps JSON property names exactly as the C# property names, with no
// camelCase conversion, unless a property attribute overrides them.
[JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Default, PropertyNamingPolicy = JsonKnownNamingPolicy.Unspecified)]
[JsonSerializable(typeof(Models.ViewModels.DiagnosticSettingsDeleteModel))]
[JsonSerializable(typeof(Models.Dtos.AzureApi.DiagnosticSettingsResourceDto))]
[JsonSerializable(typeof(Models.ViewModels.DiagnosticsSettingsEditModel))]
[JsonSerializable(typeof(Models.Dtos.AzureApi.SubscriptionDTO))]
[JsonSerializable(typeof(Gallerel.Contracts.Agent.Source.SourceDto))]
[JsonSerializable(typeof(Models.Dtos.AzureApi.AzureApiResourceGroupResponse))]
[JsonSerializable(typeof(Models.Dtos.AzureApi.AzureApiWorkflowResponse))]
[JsonSerializable(typeof(Models.Dtos.AzureApi.AzureApiWebsiteResponse))]
[JsonSerializable(typeof(Gallerel.Contracts.Agent.ApiCollection.ApiCollectionDto))]
[JsonSerializable(typeof(Contracts.Agent.Mustache.ActionDto))]
[JsonSerializable(typeof(Gallerel.Contracts.Agent.AutoFields.RemoteConfigurationDto))]
[JsonSerializable(typeof(Transfer))]
[JsonSerializable(typeof(Models.Settings.SettingsModel))]
[JsonSerializable(typeof(Models.Settings.SettingsJsonModel))]
[JsonSerializable(typeof(Models.Dtos.AzureApi.AzureApiLocationsResponse))]
[JsonSerializable(typeof(Models.Dtos.AzureApi.LocationDto))]
[JsonSerializable(typeof(Models.Dtos.AzureApi.AzureDiagnosticSettingsResourceResponse))]
[JsonSerializable(typeof(Models.Dtos.AzureApi.AzureApiStandardWorkflowResponse))]
[JsonSerializable(typeof(Models.Dtos.AzureApi.AzureApiBatchRequest))]
[JsonSerializable(typeof(Models.Dtos.AzureApi.AppSettingsDTO))]
[JsonSerializable(typeof(Contracts.Agent.ApiCollection.ApiCollectionDto))]
[JsonSerializable(typeof(Models.Dtos.AzureApi.WorkflowRunDTO))]
[JsonSerializable(typeof(Models.Dtos.AzureApi.AzureApiWorkflowRunActionRepetitionResponse))]
[JsonSerializable(typeof(Models.Dtos.AzureApi.BatchResponsesList))]
[JsonSerializable(typeof(Models.Dtos.EventHub.WorkflowRuntimeLog))]
[JsonSerializable(typeof(Models.Dtos.EventHub.EventHubRecords<Models.Dtos.EventHub.WorkflowRuntimeLog>))]
[JsonSerializable(typeof(List<Models.Dtos.EventHub.WorkflowRuntimeLog>))]
[JsonSerializable(typeof(System.Text.Json.JsonElement))]
public partial class JsonContext : JsonSerializerContext { }
