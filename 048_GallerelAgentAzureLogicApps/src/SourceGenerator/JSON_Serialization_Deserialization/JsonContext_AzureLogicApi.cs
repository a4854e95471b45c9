/*
 * Declares a System.Text.Json source-generated serializer context. At compile time the generator
 * emits serialization metadata for each type listed in the JsonSerializable attributes below, and
 * for the types reachable through their properties, so settings, Gallerel DTOs, Azure API
 * responses and Event Hub records can be read and written without runtime reflection. A type that
 * is neither listed nor reachable has no metadata here and cannot be serialized through this
 * context.
 */
namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
    using Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi;
    using Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub;
    using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection;
    using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos;
    using Gallerel.Agent.AzureLogicApps.Models.Settings;
    using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
    using System.Collections.Generic;
    using System.Text.Json;
    using System.Text.Json.Serialization;

    // With an unspecified naming policy, JSON names match the C# property names as declared,
    // unless a property carries its own name attribute. Generic types need each closed form
    // listed, hence both EventHubRecords<WorkflowRuntimeLog> and List<WorkflowRuntimeLog>.
    // JsonElement is listed so untyped JSON fragments can be held as-is.
    [JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.Unspecified)]
    [JsonSerializable(typeof(SettingsModel))]

    // Gallerel DTOs
    [JsonSerializable(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection))]
    [JsonSerializable(typeof(Gallerel.Libraries.Models.Generic.Mustache.Actions.Action))]
    [JsonSerializable(typeof(Gallerel.Libraries.Models.Generic.AutoFields.RemoteConfiguration))]
    [JsonSerializable(typeof(Gallerel.Libraries.Models.Generic.File.Transfer))]

    // Azure Api Responses
    [JsonSerializable(typeof(AzureApiResourceGroupResponse))]
    [JsonSerializable(typeof(AzureApiWorkflowResponse))]
    [JsonSerializable(typeof(AzureApiStandardWorkflowResponse))]
    [JsonSerializable(typeof(AzureApiWebsiteResponse))]
    [JsonSerializable(typeof(AzureApiLocationsResponse))]
    [JsonSerializable(typeof(LocationDto))]
    [JsonSerializable(typeof(AzureDiagnosticSettingsResourceResponse))]
    [JsonSerializable(typeof(DiagnosticSettingsResourceDto))]
    [JsonSerializable(typeof(AzureApiBatchRequest))]
    [JsonSerializable(typeof(SubscriptionDTO))]
    [JsonSerializable(typeof(AppSettingsDTO))]
    [JsonSerializable(typeof(ApiCollectionDto))]
    [JsonSerializable(typeof(Source))]

    // For Diagnostic Settings Edit
    [JsonSerializable(typeof(DiagnosticsSettingsEditModel))]
    [JsonSerializable(typeof(DiagnosticSettingsDeleteModel))]

    // History    
    [JsonSerializable(typeof(WorkflowRunDTO))]
    [JsonSerializable(typeof(AzureApiWorkflowRunActionRepetitionResponse))]
    [JsonSerializable(typeof(BatchResponsesList))]

    // Event Hub     
    [JsonSerializable(typeof(WorkflowRuntimeLog))]
    [JsonSerializable(typeof(EventHubRecords<WorkflowRuntimeLog>))]
    [JsonSerializable(typeof(List<WorkflowRuntimeLog>))]
    [JsonSerializable(typeof(JsonElement))]
    public partial class JsonContext : JsonSerializerContext
    {
    }
}
