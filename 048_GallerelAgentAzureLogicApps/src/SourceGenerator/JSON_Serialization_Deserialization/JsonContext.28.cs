/*
 * Gives System.Text.Json compile-time metadata for the Azure API, settings, view-model, API
 * collection and Event Hub types named below, so they can be serialized and deserialized without
 * runtime reflection. Callers pass the generated JsonContext.Default.<TypeName> property, or this
 * context, to JsonSerializer. A root type added here also brings in the types reachable through
 * its public properties.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;

namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
    // Default mode generates both metadata and fast-path serialization code. Unspecified naming
    // keeps each property's declared name, or its JsonPropertyName, with no camelCase conversion.
    // Each closed generic type, such as EventHubRecords<WorkflowRuntimeLog> and
    // List<WorkflowRuntimeLog>, needs its own entry. JsonElement covers payloads that are read
    // without a fixed model.
    [JsonSourceGenerationOptions(
    GenerationMode = JsonSourceGenerationMode.Default,
        PropertyNamingPolicy = JsonKnownNamingPolicy.Unspecified)]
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
    [JsonSerializable(typeof(Models.DTO.Gallerel.ApiCollection.ApiCollectionDto))]
    [JsonSerializable(typeof(Models.DTO.AzureApi.WorkflowRunDTO))]
    [JsonSerializable(typeof(AzureApiWorkflowRunActionRepetitionResponse))]
    [JsonSerializable(typeof(BatchResponsesList))]
    [JsonSerializable(typeof(Models.DTO.EventHub.WorkflowRuntimeLog))]
    [JsonSerializable(typeof(Models.DTO.EventHub.EventHubRecords<Models.DTO.EventHub.WorkflowRuntimeLog>))]
    [JsonSerializable(typeof(List<Models.DTO.EventHub.WorkflowRuntimeLog>))]
    [JsonSerializable(typeof(System.Text.Json.JsonElement))]
    public partial class JsonContext : JsonSerializerContext
    {
    }
}
