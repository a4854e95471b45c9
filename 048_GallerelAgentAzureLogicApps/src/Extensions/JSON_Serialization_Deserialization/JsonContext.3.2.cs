using System.Collections.Generic;
using System.Text.Json.Serialization;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;

namespace Gallerel.Agent.AzureLogicApps.Extensions.JSON_Serialization_Deserialization
{
    #region JSON Source Generation for Serialization
    // Default mode generates both metadata and fast-path serialization code for every listed type
    // and the types reachable from its properties. A type that is neither listed nor reachable has
    // no metadata here, so serializing or deserializing it through this context fails at runtime.
    // Generic and collection roots must be listed in their closed form:
    // EventHubRecords<WorkflowRuntimeLog> covers only that instantiation, and a payload read
    // directly as List<WorkflowRuntimeLog> needs its own entry. JsonElement is listed so untyped
    // JSON can still go through the context. No naming policy is applied, so each JSON key is the
    // C# property name as declared unless the property sets its own name. Renaming a property on
    // SettingsModel therefore changes the key it is saved and read under.
    [JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Default, PropertyNamingPolicy = JsonKnownNamingPolicy.Unspecified)]
    [JsonSerializable(typeof(DiagnosticSettingsDeleteModel))]       // Source generate serialization code for DiagnosticSettingsDeleteModel.
    [JsonSerializable(typeof(DiagnosticSettingsResourceDto))]       // Source generate serialization code for DiagnosticSettingsResourceDto.
    [JsonSerializable(typeof(DiagnosticsSettingsEditModel))]        // Source generate serialization code for DiagnosticsSettingsEditModel.
    [JsonSerializable(typeof(SubscriptionDTO))]                     // Source generate serialization code for SubscriptionDTO.
    [JsonSerializable(typeof(Gallerel.Contracts.Agent.Source.SourceDto))] // Source generate serialization code for Source DTO.
    [JsonSerializable(typeof(AzureApiResourceGroupResponse))]       // Source generate serialization code for AzureApiResourceGroupResponse.
    [JsonSerializable(typeof(AzureApiWorkflowResponse))]            // Source generate serialization code for AzureApiWorkflowResponse.
    [JsonSerializable(typeof(AzureApiWebsiteResponse))]             // Source generate serialization code for AzureApiWebsiteResponse.
    [JsonSerializable(typeof(Gallerel.Contracts.Agent.ApiCollection.ApiCollectionDto))] // Source generate serialization code for ApiCollection DTO.
    [JsonSerializable(typeof(Gallerel.Contracts.Agent.Mustache.ActionDto))] // Source generate serialization code for Action DTO.
    [JsonSerializable(typeof(Gallerel.Contracts.Agent.AutoFields.RemoteConfigurationDto))] // Source generate serialization code for RemoteConfiguration DTO.
    [JsonSerializable(typeof(Transfer))]                            // Source generate serialization code for Transfer.

    [JsonSerializable(typeof(SettingsModel))]                       // Source generate serialization code for SettingsModel.

    [JsonSerializable(typeof(AzureApiLocationsResponse))]           // Source generate serialization code for AzureApiLocationsResponse.
    [JsonSerializable(typeof(LocationDto))]                         // Source generate serialization code for LocationDto.
    [JsonSerializable(typeof(AzureDiagnosticSettingsResourceResponse))] // Source generate serialization code for AzureDiagnosticSettingsResourceResponse.
    [JsonSerializable(typeof(AzureApiStandardWorkflowResponse))]    // Source generate serialization code for AzureApiStandardWorkflowResponse.
    [JsonSerializable(typeof(AzureApiBatchRequest))]                // Source generate serialization code for AzureApiBatchRequest.
    [JsonSerializable(typeof(AppSettingsDTO))]                      // Source generate serialization code for AppSettingsDTO
    [JsonSerializable(typeof(Gallerel.Contracts.Agent.ApiCollection.ApiCollectionDto))] // Source generate serialization code for ApiCollectionDto.
    [JsonSerializable(typeof(WorkflowRunDTO))]                      // Source generate serialization code for WorkflowRunDTO.
    [JsonSerializable(typeof(AzureApiWorkflowRunActionRepetitionResponse))]  // Source generate serialization code for AzureApiWorkflowRunActionRepetitionResponse.
    [JsonSerializable(typeof(BatchResponsesList))]                  // Source generate serialization code for BatchResponsesList.
    [JsonSerializable(typeof(WorkflowRuntimeLog))]                  // Source generate serialization code for WorkflowRuntimeLog.
    [JsonSerializable(typeof(EventHubRecords<WorkflowRuntimeLog>))] // Source generate serialization code for EventHubRecords.
    [JsonSerializable(typeof(List<WorkflowRuntimeLog>))]            // Source generate serialization code for List<WorkflowRuntimeLog>.
    [JsonSerializable(typeof(System.Text.Json.JsonElement))]     // Source generate serialization code for JsonElement.

    ///<summary>JSON source generation context for the agent's DTOs and settings.</summary>
    public partial class JsonContext : JsonSerializerContext { }
    #endregion JSON Source Generation for Serialization
}
