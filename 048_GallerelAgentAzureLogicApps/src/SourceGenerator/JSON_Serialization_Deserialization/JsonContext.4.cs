/*
 * Declares a compile-time System.Text.Json serialization context whose generated code supplies
 * metadata for the Azure API, Event Hub, settings and collection DTOs listed below. Serializer
 * calls can then pass this context or one of its generated type-info properties instead of relying
 * on runtime reflection. The class body stays empty because the source generator writes the rest
 * of the partial class.
 */
using Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub;
using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
    // Default mode asks the generator for both metadata and fast-path serialization logic where a
    // type supports it. Each type used through this context must appear in an attribute, and
    // generic types must be listed in closed form, such as EventHubRecords<WorkflowRuntimeLog> and
    // List<WorkflowRuntimeLog>. JsonElement is listed so that untyped JSON payloads can also go
    // through the context.
    [JsonSourceGenerationOptions(
        GenerationMode = JsonSourceGenerationMode.Default)]
    [JsonSerializable(typeof(DiagnosticSettingsDeleteModel))]
    [JsonSerializable(typeof(DiagnosticSettingsResourceDto))]
    [JsonSerializable(typeof(DiagnosticsSettingsEditModel))]
    [JsonSerializable(typeof(SubscriptionDTO))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source))]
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
    [JsonSerializable(typeof(System.Collections.Generic.List<WorkflowRuntimeLog>))]
    [JsonSerializable(typeof(System.Text.Json.JsonElement))]

    public partial class JsonContext : JsonSerializerContext
    { }
}
