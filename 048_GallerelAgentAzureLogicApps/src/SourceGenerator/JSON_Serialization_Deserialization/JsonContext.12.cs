/*
 * Registers the JSON models for Azure API, Event Hub and settings data with the System.Text.Json
 * source generator, which builds serialization code for them when the project compiles. For each
 * type listed on the partial context, the generator adds a typed metadata property (for example
 * JsonContext.Default.SettingsModel) that serializer calls can take in place of runtime
 * reflection. Types reached through the properties of a listed type are generated as well. A type
 * that is neither listed nor reachable has no metadata here, so serializing it through this
 * context fails at run time.
 */
using Gallerel.Libraries.Models.Generic.File;
using System.Text.Json.Serialization;

using Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;

using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection;
using Gallerel.Agent.AzureLogicApps.Models.Settings;

using System.Text.Json.Serialization.Metadata;
using Gallerel.Agent.AzureLogicApps.Helpers;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using SubscriptionDTO = Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO;

// Source Generator for REST API and appsettings.shared.json deserialization.
// The generator creates the code based on the classes used by the REST API and appsettings.shared.json,
namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
    // Default mode generates both the type metadata and the faster direct-write serialization
    // code. Generic types such as List<WorkflowRuntimeLog> and EventHubRecords<WorkflowRuntimeLog>
    // have to be listed in their closed form. JsonElement is included so that JSON with no fixed
    // shape can still be read through this context.
    [JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Default)]
    [JsonSerializable(typeof(DiagnosticSettingsDeleteModel))]
    [JsonSerializable(typeof(DiagnosticSettingsResourceDto))]
    [JsonSerializable(typeof(DiagnosticsSettingsEditModel))]
    [JsonSerializable(typeof(SubscriptionDTO))]
    [JsonSerializable(typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source))]
    [JsonSerializable(typeof(AzureApiResourceGroupResponse))]
    [JsonSerializable(typeof(AzureApiWorkflowResponse))]
    [JsonSerializable(typeof(AzureApiWebsiteResponse))]
    [JsonSerializable(typeof(ApiCollection))]
    [JsonSerializable(typeof(Gallerel.Libraries.Models.Generic.Mustache.Actions.Action))]
    [JsonSerializable(typeof(RemoteConfiguration))]
    [JsonSerializable(typeof(Transfer))]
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
    [JsonSerializable(typeof(System.Text.Json.JsonElement))]
    public partial class JsonContext : JsonSerializerContext
    {
    }
}
