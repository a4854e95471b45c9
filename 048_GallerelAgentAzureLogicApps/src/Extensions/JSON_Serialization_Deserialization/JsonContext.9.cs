/*
 * Declares one source-generated System.Text.Json context that holds compile-time serialization
 * metadata for the messages, settings, cloud API responses and event stream records the agent
 * reads and writes. Callers pass this context, or one of its generated type properties, to the
 * serializer, so no reflection-based metadata is built at run time. Types reachable through the
 * properties of a listed type are generated with it. A type that is neither listed nor reachable
 * has no metadata here and cannot go through this context.
 */
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;

using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Extensions.JSON_Serialization_Deserialization;

#pragma warning disable CA1825

// Default generation mode emits both metadata and fast-path serialization code for each listed
// type, and an unspecified naming policy keeps JSON property names exactly as declared in C#
// unless an attribute on the property renames it. The closed generic EventHubRecords of
// WorkflowRuntimeLog is listed as that concrete type, because generation works only on closed
// types. JsonElement is listed so a payload whose shape is not fixed can be read without a typed
// model.
[JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Default, PropertyNamingPolicy = JsonKnownNamingPolicy.Unspecified)]
[JsonSerializable(typeof(Gallerel.Contracts.Agent.ApiCollection.ApiCollectionDto))]
[JsonSerializable(typeof(Gallerel.Contracts.Agent.AutoFields.RemoteConfigurationDto))]
[JsonSerializable(typeof(Gallerel.Contracts.Agent.Mustache.ActionDto))]
[JsonSerializable(typeof(Gallerel.Contracts.Agent.Source.SourceDto))]

// Incoming messages
[JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.ViewModels.DiagnosticSettingsDeleteModel))]
[JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.ViewModels.DiagnosticsSettingsEditModel))]

// Settings model
[JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Settings.SettingsModel))]

// Azure API response DTOs
[JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiResourceGroupResponse))]
[JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiWorkflowResponse))]
[JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiStandardWorkflowResponse))]
[JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiWebsiteResponse))]
[JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiLocationsResponse))]
[JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiBatchRequest))]
[JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiWorkflowRunActionRepetitionResponse))]
[JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureDiagnosticSettingsResourceResponse))]
[JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.WorkflowRunDTO))]
[JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.LocationDto))]
[JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.SubscriptionDTO))]
[JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AppSettingsDTO))]
[JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.DiagnosticSettingsResourceDto))]
[JsonSerializable(typeof(Gallerel.Contracts.Agent.ApiCollection.ApiCollectionDto))]

// Azure API batch response typed deserialization
[JsonSerializable(typeof(BatchResponsesList))]

// EventHub DTOs
[JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub.EventHubRecords<Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub.WorkflowRuntimeLog>))]
[JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub.WorkflowRuntimeLog))]

// Additional collection types
[JsonSerializable(typeof(List<Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub.WorkflowRuntimeLog>))]
[JsonSerializable(typeof(System.Text.Json.JsonElement))]
[JsonSerializable(typeof(Transfer))]
public partial class JsonContext : JsonSerializerContext;
