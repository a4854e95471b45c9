/*
 * Registers model, Azure API response, settings and Event Hub log types with the System.Text.Json
 * source generator, which emits compile-time serialization metadata for each listed type into the
 * partial JsonContext class. Callers can then pass the generated JsonContext.Default type info to
 * JsonSerializer instead of relying on runtime reflection. Closed generic shapes such as
 * EventHubRecords<WorkflowRuntimeLog> and List<WorkflowRuntimeLog> get their own entries because
 * each one needs its own generated metadata. JsonElement is included so that untyped JSON
 * fragments can also go through the same context.
 */
using Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub;
using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization {

    #region JsonSerializerOptions

    // Unspecified applies no naming conversion, so a property named ResourceGroup is written and
    // matched as "ResourceGroup" rather than "resourceGroup", unless a property-level attribute
    // overrides it. Switching this to a policy such as CamelCase would change the JSON names for
    // every registered type at once.
    [JsonSourceGenerationOptions(
        PropertyNamingPolicy = JsonKnownNamingPolicy.Unspecified)] // Controls whether property names are used as is

    #endregion

    // .NET JsonSerializer - Source Generation -> http://aka.ms/serializer-source-generation -> JSON serialization -> https://learn.microsoft.com/en-us/dotnet/standard/serialization/system-text-json/source-generation
    [JsonSerializable(typeof(DiagnosticSettingsDeleteModel))]
    [JsonSerializable(typeof(DiagnosticSettingsResourceDto))]
    [JsonSerializable(typeof(DiagnosticsSettingsEditModel))]
    [JsonSerializable(typeof(SubscriptionDTO))]
    [JsonSerializable(typeof(Models.DTO.Gallerel.ApiCollection.SourceDtos.Source))]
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
    public partial class JsonContext : JsonSerializerContext {



    }
}
