/*
 * Declares a System.Text.Json source-generated serializer context, so metadata and serialization
 * code for the listed Azure API DTOs, settings, view models and Event Hub log records are produced
 * at compile time instead of being discovered by runtime reflection. Callers pass this context, or
 * one of its generated type-info properties, to JsonSerializer calls. The class stays partial and
 * empty because the generator supplies its body.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.Core.Abstractions;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
using Gallerel.Contracts.Agent.ApiCollection;
using Gallerel.Contracts.Agent.AutoFields;
using Gallerel.Contracts.Agent.Mustache;
using Gallerel.Contracts.Agent.Source;

namespace Gallerel.Agent.AzureLogicApps.Extensions.JSON_Serialization_Deserialization
{
    // An unspecified naming policy keeps C# property names as written unless a member attribute
    // says otherwise. Closed generic types such as the Event Hub wrapper and the list must be
    // named explicitly. A type reachable from none of these roots gets no metadata, so serializing
    // it through this context fails until it is added here.
    [JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Default, PropertyNamingPolicy = JsonKnownNamingPolicy.Unspecified)]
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

    public partial class JsonContext : JsonSerializerContext { }
}
