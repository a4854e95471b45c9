using System.Collections.Generic;
using System.Text.Json.Serialization;

using Gallerel.Libraries.Api;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;

using Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub;
using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization;

using Action = Gallerel.Libraries.Models.Generic.Mustache.Actions.Action;
using SourceDtos = Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos;

namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
    /// <summary>
    /// To be backwards-compatible with deserialization behavior from earlier versions, the source generator
    /// by default will consider all public properties present on your types when it performs serialization
    /// or deserialization.
    /// This class is used to customize the behavior of serialization and deserialization of your types.
    /// The Generation mode affects what logic gets emitted for each property.
    /// If you set GenerationMode to Default, then the source generator will look at what options are set inside
    /// this JsonSerializerOptions.
    /// It will emit different source code for each property based on all the enabled options.
    /// If you set say PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    /// then the source generator will emit a call-site to ConvertName that is based on a camel cased naming convention,
    /// but this behavior is just a subset of the JsonSerializerOptions,
    /// since we cannot emit source code for any JsonSerializerOptions because it accepts a Func&lt;string, string&gt;,
    /// which means that any method can be called.
    /// If you set GenerationMode to Metadata, then the source generator will always generate the Metadata version of
    /// serialization/deserialization logic.
    /// </summary>
    [JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Default, PropertyNamingPolicy = JsonKnownNamingPolicy.Unspecified)]
    // MESSAGES
    [JsonSerializable(typeof(ApiCollection))]
    [JsonSerializable(typeof(Action))]
    // CONFIGURATION
    [JsonSerializable(typeof(RemoteConfiguration))]
    [JsonSerializable(typeof(Transfer))]
    [JsonSerializable(typeof(SettingsModel))]
    [JsonSerializable(typeof(SettingsJsonModel))]
    // HUB
    [JsonSerializable(typeof(WorkflowRuntimeLog))]
    [JsonSerializable(typeof(EventHubRecords<WorkflowRuntimeLog>))]
    [JsonSerializable(typeof(List<WorkflowRuntimeLog>))]
    // AZURE API
    [JsonSerializable(typeof(AzureApiLocationsResponse))]
    [JsonSerializable(typeof(LocationDto))]
    [JsonSerializable(typeof(AzureApiResourceGroupResponse))]
    [JsonSerializable(typeof(AzureApiWorkflowResponse))]
    [JsonSerializable(typeof(AzureApiStandardWorkflowResponse))]
    [JsonSerializable(typeof(AzureApiWebsiteResponse))]
    [JsonSerializable(typeof(AzureDiagnosticSettingsResourceResponse))]
    [JsonSerializable(typeof(AzureApiBatchRequest))]
    [JsonSerializable(typeof(BatchResponsesList))]
    [JsonSerializable(typeof(AzureApiWorkflowRunActionRepetitionResponse))]
    [JsonSerializable(typeof(DiagnosticsSettingsEditModel))]
    [JsonSerializable(typeof(DiagnosticSettingsDeleteModel))]
    [JsonSerializable(typeof(DiagnosticSettingsResourceDto))]
    [JsonSerializable(typeof(AppSettingsDTO))]
    [JsonSerializable(typeof(SubscriptionDTO))]
    [JsonSerializable(typeof(WorkflowRunDTO))]
    // API Collections
    [JsonSerializable(typeof(ApiCollectionDto))]
    [JsonSerializable(typeof(SourceDtos.Source))]
    // JSON Element
    [JsonSerializable(typeof(System.Text.Json.JsonElement))]
    public partial class JsonContext : JsonSerializerContext
    {
    }
}
