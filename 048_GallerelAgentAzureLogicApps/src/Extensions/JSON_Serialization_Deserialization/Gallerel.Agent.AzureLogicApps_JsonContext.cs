/*
 * Declares a System.Text.Json source-generated serializer context for Azure management API
 * responses and batch requests, diagnostic settings models, Event Hub workflow runtime logs,
 * shared agent contract DTOs and the agent's settings model. The class body is empty because the
 * source generator fills in the partial class with compile-time JsonTypeInfo metadata for each
 * type listed in the attributes. Callers hand this context, or one of its type-info properties, to
 * JsonSerializer so that no runtime reflection is needed. A type with no generated metadata here
 * cannot be serialized through this context.
 */
namespace Gallerel.Agent.AzureLogicApps.Extensions.JSON_Serialization_Deserialization
{
    // GenerationMode Default asks the generator for both metadata and fast-path serialization
    // logic. PropertyNamingPolicy Unspecified applies no naming policy, so JSON names match the C#
    // property names unless an attribute on the property says otherwise. Types reachable from a
    // listed type, such as nested property types, also get metadata. The closed generic forms
    // EventHubRecords of WorkflowRuntimeLog and List of WorkflowRuntimeLog are each registered by
    // name, because the generator only produces metadata for concrete types. Including JsonElement
    // lets callers read or write JSON whose shape is unknown through the same context.
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(GenerationMode = global::System.Text.Json.Serialization.JsonSourceGenerationMode.Default, PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.Unspecified)]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.ViewModels.DiagnosticSettingsDeleteModel))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.DiagnosticSettingsResourceDto))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.ViewModels.DiagnosticsSettingsEditModel))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.SubscriptionDTO))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Contracts.Agent.Source.SourceDto))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiResourceGroupResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiWorkflowResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiWebsiteResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Contracts.Agent.ApiCollection.ApiCollectionDto))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Contracts.Agent.Mustache.ActionDto))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Contracts.Agent.AutoFields.RemoteConfigurationDto))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Transfer))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.SettingsModel))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiLocationsResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.LocationDto))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureDiagnosticSettingsResourceResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiStandardWorkflowResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiBatchRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AppSettingsDTO))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Contracts.Agent.ApiCollection.ApiCollectionDto))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.WorkflowRunDTO))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiWorkflowRunActionRepetitionResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.BatchResponsesList))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub.WorkflowRuntimeLog))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub.EventHubRecords<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub.WorkflowRuntimeLog>))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub.WorkflowRuntimeLog>))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Text.Json.JsonElement))]
    public partial class JsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
