/*
 * Declares a System.Text.Json source-generation context, so the listed Azure API, Event Hub,
 * settings and collection DTOs serialize from compile-time metadata instead of runtime reflection.
 * The generator fills in this partial class with one type-info property per listed type. Callers
 * pass the context or those properties to JsonSerializer. Warnings are suppressed for the whole
 * file and restored at its end.
 */
#pragma warning disable
namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
    using System;
    using System.Buffers;
    using System.Text.Json;
    using System.Collections.Generic;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;
    using Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi;
    using Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub;
    using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection;
    using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos;
    using Gallerel.Agent.AzureLogicApps.Models.Settings;
    using Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup;
    using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
    using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
    using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
    using Gallerel.Libraries.Models.Generic.Mustache.Fields;
    using Gallerel.Libraries.Models.Generic.Mustache.Actions;
    using Gallerel.Libraries.Models.Generic.AutoFields;
    using Gallerel.Libraries.Models.Generic.File;

    // Each attribute roots one type for the generator, and types reachable through its properties
    // are included too. Generic types such as EventHubRecords and List are listed as closed
    // constructions, because only concrete types get metadata. The Mustache Action type is fully
    // qualified because the using for System also brings in System.Action, which would make the
    // bare name ambiguous. The Unspecified naming policy keeps CLR property names unless an
    // attribute renames them.
    [JsonSerializable(typeof(DiagnosticSettingsDeleteModel))]
    [JsonSerializable(typeof(DiagnosticSettingsResourceDto))]
    [JsonSerializable(typeof(DiagnosticsSettingsEditModel))]
    [JsonSerializable(typeof(SubscriptionDTO))]
    [JsonSerializable(typeof(Source))]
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
    [JsonSerializable(typeof(JsonElement))]
    [JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Default, PropertyNamingPolicy = JsonKnownNamingPolicy.Unspecified)]
    public partial class JsonContext : JsonSerializerContext
    {
    }
}
#pragma warning restore
