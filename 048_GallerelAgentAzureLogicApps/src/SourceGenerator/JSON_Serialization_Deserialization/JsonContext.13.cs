/*
 * Declares a System.Text.Json source-generation context whose attributes list the types it can
 * handle: Azure management API responses, Event Hub log records, batch responses, settings, view
 * models and API collection DTOs. At build time the generator adds serialization metadata for each
 * listed type to this partial class. Reading and writing these types through the context therefore
 * needs no runtime reflection. A type missing from the list has no generated metadata in this
 * context, so any new DTO handled through it must be added as its own attribute.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.Libraries.Models.Generic.Mustache;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.HttpSys;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Primitives;
using Microsoft.Identity.Client;

using Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub;
using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection;
using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Management;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using Gallerel.Agent.AzureLogicApps.Services.AzureApi;

namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization;

// Default mode asks the generator for both type metadata and fast-path code, but the fast path is
// used only when writing JSON, while reading relies on the metadata. Each closed generic, such as
// EventHubRecords<WorkflowRuntimeLog> or List<WorkflowRuntimeLog>, is a separate type and needs
// its own entry. The JsonElement entry lets payloads without a DTO be read as raw JSON trees.
[JsonSourceGenerationOptions(
    GenerationMode = JsonSourceGenerationMode.Default)]

// WORKFLOW
[JsonSerializable(typeof(WorkflowRunDTO))]
[JsonSerializable(typeof(AzureApiWorkflowRunActionRepetitionResponse))]

// EVENT HUB
[JsonSerializable(typeof(WorkflowRuntimeLog))]
[JsonSerializable(typeof(EventHubRecords<WorkflowRuntimeLog>))]
[JsonSerializable(typeof(List<WorkflowRuntimeLog>))]

// BATCH
[JsonSerializable(typeof(BatchResponsesList))]

// DEPLOYMENT
[JsonSerializable(typeof(JsonElement))]

// API
[JsonSerializable(typeof(SubscriptionDTO))]
[JsonSerializable(typeof(ApiCollectionDto))]
[JsonSerializable(typeof(ApiCollection))]
[JsonSerializable(typeof(Source))]

// AUTO FIELDS
[JsonSerializable(typeof(RemoteConfiguration))]
[JsonSerializable(typeof(Transfer))]
[JsonSerializable(typeof(Actions.Action))]

// SETTINGS
[JsonSerializable(typeof(SettingsModel))]
[JsonSerializable(typeof(SettingsJsonModel))]

// AZURE LOGIC APPS
[JsonSerializable(typeof(AzureApiBatchRequest))]
[JsonSerializable(typeof(AzureApiLocationsResponse))]
[JsonSerializable(typeof(LocationDto))]
[JsonSerializable(typeof(AzureApiResourceGroupResponse))]
[JsonSerializable(typeof(AzureApiWorkflowResponse))]
[JsonSerializable(typeof(AzureDiagnosticSettingsResourceResponse))]
[JsonSerializable(typeof(DiagnosticSettingsResourceDto))]
[JsonSerializable(typeof(AzureApiStandardWorkflowResponse))]
[JsonSerializable(typeof(AppSettingsDTO))]

// VIEW MODELS
[JsonSerializable(typeof(DiagnosticSettingsDeleteModel))]
[JsonSerializable(typeof(DiagnosticsSettingsEditModel))]

// WEBSITES
// Wraps value[] inside A L R D match "web". Reason: HttpClientDeserializeService<T>
[JsonSerializable(typeof(AzureApiWebsiteResponse))]

public partial class JsonContext : JsonSerializerContext
{
}
