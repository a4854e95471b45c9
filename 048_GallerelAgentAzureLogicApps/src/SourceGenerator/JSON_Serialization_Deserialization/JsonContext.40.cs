/*
 * Maps .NET types to the System.Text.Json metadata used to read and write the agent's Azure
 * management API payloads, Event Hub runtime logs, settings models and API collection documents.
 * The attributes on the class set the naming and generation options and name the root types.
 * GetTypeInfo answers a runtime Type by walking a chain of exact equality checks and returning the
 * matching metadata property of this same context, or null when no check matches. A caller can
 * pass the context, or one of its typed properties, to JsonSerializer so these types are handled
 * without reflection-based metadata. The lookup reads no mutable state and changes none, so calls
 * need no particular order.
 */
namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
    // An Unspecified naming policy means no renaming: a property named DisplayName is written and
    // matched as "DisplayName" unless an attribute on that property says otherwise. Default
    // generation mode asks for type metadata plus, where a type allows it, direct serialization
    // logic, so the context supports both reading and writing these types.
    [System.Text.Json.Serialization.JsonSourceGenerationOptions(PropertyNamingPolicy = System.Text.Json.Serialization.JsonKnownNamingPolicy.Unspecified, GenerationMode = System.Text.Json.Serialization.JsonSourceGenerationMode.Default)]
    [System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.ViewModels.DiagnosticSettingsDeleteModel))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.DiagnosticSettingsResourceDto))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.ViewModels.DiagnosticsSettingsEditModel))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiResourceGroupResponse))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiWorkflowResponse))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiWebsiteResponse))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Libraries.Models.Generic.Mustache.Actions.Action))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Libraries.Models.Generic.AutoFields.RemoteConfiguration))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Libraries.Models.Generic.File.Transfer))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.SettingsModel))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.SettingsJsonModel))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiLocationsResponse))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationDto))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureDiagnosticSettingsResourceResponse))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiStandardWorkflowResponse))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiBatchRequest))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AppSettingsDTO))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.ApiCollectionDto))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunDTO))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiWorkflowRunActionRepetitionResponse))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponsesList))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLog))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubRecords<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLog>))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLog>))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Text.Json.JsonElement))]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Text.Json.SourceGeneration", "7.0.9.7226")]
    public partial class JsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        // Resolves the metadata for one requested Type through 157 checks. The comparison uses ==
        // on Type objects, which is exact identity: a subclass of a listed model, an interface
        // such as IList<string>, or string[] in place of List<string> matches no branch. The
        // requested Type is compared, not the runtime type of some value, so a caller asking for
        // typeof(object) gets the object entry even when the value is a string. Every listed type
        // appears once, so at most one branch matches; order affects only how many comparisons run
        // before a hit.
        public override global::System.Text.Json.Serialization.Metadata.JsonTypeInfo GetTypeInfo(global::System.Type type)
        {
            // Every branch follows this pattern: one typeof comparison, then the property named
            // after the type. Built-ins and closed generics get readable property names, such as
            // String for string and DictionaryStringString for Dictionary<string, string>.
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.ViewModels.DiagnosticSettingsDeleteModel))
            {
                return this.DiagnosticSettingsDeleteModel;
            }
            // Only an exact request for string lands here; string members nested in the models
            // below resolve through this same entry.
            if (type == typeof(string))
            {
                return this.String;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.DiagnosticSettingsResourceDto))
            {
                return this.DiagnosticSettingsResourceDto;
            }
            // Matches only when both type arguments are string. Dictionary<string, object> and
            // Dictionary<string, WorkflowRunActionPropertiesDTO> have their own branches further
            // down, and any other closed Dictionary type returns null.
            if (type == typeof(global::System.Collections.Generic.Dictionary<string, string>))
            {
                return this.DictionaryStringString;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.DiagnosticSettingsResourceProperties))
            {
                return this.DiagnosticSettingsResourceProperties;
            }
            // The list and its element type are separate entries: the list metadata describes the
            // JSON array, the element metadata each item in it. LogSettingsDto[] or
            // IEnumerable<LogSettingsDto> is a different Type and still returns null.
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LogSettingsDto>))
            {
                return this.ListLogSettingsDto;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LogSettingsDto))
            {
                return this.LogSettingsDto;
            }
            // bool, int and long each have their own entry; a request for int does not match long
            // at the Int64 branch or Nullable<int> at the NullableInt32 branch.
            if (type == typeof(bool))
            {
                return this.Boolean;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.RetentionPolicyDto))
            {
                return this.RetentionPolicyDto;
            }
            if (type == typeof(int))
            {
                return this.Int32;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.MetricSettings>))
            {
                return this.ListMetricSettings;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.MetricSettings))
            {
                return this.MetricSettings;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.ViewModels.DiagnosticsSettingsEditModel))
            {
                return this.DiagnosticsSettingsEditModel;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.ViewModels.LogicAppsType))
            {
                return this.LogicAppsType;
            }
            // DiagnosticSettingRequestBody and the Properties, Metric, RetentionPolicy and Log
            // types checked after it are different classes from
            // DiagnosticSettingsResourceProperties, MetricSettings, RetentionPolicyDto and
            // LogSettingsDto above. Matching by Type means classes with similar names never share
            // metadata.
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.DiagnosticSettingRequestBody))
            {
                return this.DiagnosticSettingRequestBody;
            }
            // Only a request for exactly object lands here. For object-typed members
            // System.Text.Json writes whatever the runtime value holds and, on reading, produces a
            // JsonElement rather than a typed model.
            if (type == typeof(object))
            {
                return this.Object;
            }
            // The Properties class matched here is the one in the AzureApi DTO namespace; a class
            // of the same simple name elsewhere would not match.
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Properties))
            {
                return this.Properties;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Metric>))
            {
                return this.ListMetric;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Metric))
            {
                return this.Metric;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.RetentionPolicy))
            {
                return this.RetentionPolicy;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log>))
            {
                return this.ListLog;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Log))
            {
                return this.Log;
            }
            // SubscriptionDTO is a root; its tenant list, tenant item, Guid and policies entries
            // follow.
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO))
            {
                return this.SubscriptionDTO;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ManagedByTenantDTO>))
            {
                return this.ListManagedByTenantDTO;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ManagedByTenantDTO))
            {
                return this.ManagedByTenantDTO;
            }
            // Guid is a value type, so typeof(Guid) and typeof(Guid?) differ; only the
            // non-nullable form has a branch, and a request for Guid? falls through to null.
            if (type == typeof(global::System.Guid))
            {
                return this.Guid;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionPoliciesDTO))
            {
                return this.SubscriptionPoliciesDTO;
            }
            // Source and its Application, Category and Resource lists come from the API collection
            // source DTO namespace. This Resource is a different class from EventHubResource near
            // the end.
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source))
            {
                return this.Source;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Application>))
            {
                return this.ListApplication;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Application))
            {
                return this.Application;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Category>))
            {
                return this.ListCategory;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Category))
            {
                return this.Category;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource>))
            {
                return this.ListResource;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource))
            {
                return this.Resource;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.ResourceStatusCode))
            {
                return this.ResourceStatusCode;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.SourceExtensions))
            {
                return this.SourceExtensions;
            }
            // Resource group, workflow and website responses are checked in the same order each
            // time: the response type, the list of item DTOs, the item DTO, then its properties
            // DTO, with shared types such as DateTime and List<string> placed where first reached.
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiResourceGroupResponse))
            {
                return this.AzureApiResourceGroupResponse;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO>))
            {
                return this.ListResourceGroupDTO;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO))
            {
                return this.ResourceGroupDTO;
            }
            // Only non-nullable DateTime matches here; a request for DateTime? reaches the
            // Nullable<DateTime> branch further down instead.
            if (type == typeof(global::System.DateTime))
            {
                return this.DateTime;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupPropertiesDTO))
            {
                return this.ResourceGroupPropertiesDTO;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiWorkflowResponse))
            {
                return this.AzureApiWorkflowResponse;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowDTO>))
            {
                return this.ListWorkflowDTO;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowDTO))
            {
                return this.WorkflowDTO;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowPropertiesDTO))
            {
                return this.WorkflowPropertiesDTO;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiWebsiteResponse))
            {
                return this.AzureApiWebsiteResponse;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WebSiteDto>))
            {
                return this.ListWebSiteDto;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WebSiteDto))
            {
                return this.WebSiteDto;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WebSiteProperties))
            {
                return this.WebSiteProperties;
            }
            // List<string> is distinct from string above and from string[]; only this exact list
            // type is covered.
            if (type == typeof(global::System.Collections.Generic.List<string>))
            {
                return this.ListString;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SiteProperties))
            {
                return this.SiteProperties;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.NameValue>))
            {
                return this.ListNameValue;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.NameValue))
            {
                return this.NameValue;
            }
            // ApiCollection and its Collection, Item, Link, Template, Pagination and Error come
            // from the shared library namespace. The agent's own ApiCollectionDto family further
            // down has separate entries, and each set only matches its own classes.
            if (type == typeof(global::Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection))
            {
                return this.ApiCollection;
            }
            if (type == typeof(global::Gallerel.Libraries.Models.Generic.Api.Collection_Json.Collection))
            {
                return this.Collection;
            }
            // Uri has built-in handling in System.Text.Json and is written as a JSON string rather
            // than an object.
            if (type == typeof(global::System.Uri))
            {
                return this.Uri;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Libraries.Models.Generic.Api.Collection_Json.Item>))
            {
                return this.ListItem;
            }
            if (type == typeof(global::Gallerel.Libraries.Models.Generic.Api.Collection_Json.Item))
            {
                return this.Item;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Libraries.Models.Generic.Api.Collection_Json.Link>))
            {
                return this.ListLink;
            }
            if (type == typeof(global::Gallerel.Libraries.Models.Generic.Api.Collection_Json.Link))
            {
                return this.Link;
            }
            // Each element of List<object> is typed object, so on reading every item arrives as a
            // JsonElement.
            if (type == typeof(global::System.Collections.Generic.List<object>))
            {
                return this.ListObject;
            }
            if (type == typeof(global::Gallerel.Libraries.Models.Generic.Api.Collection_Json.Template))
            {
                return this.Template;
            }
            if (type == typeof(global::Gallerel.Libraries.Models.Generic.Api.Collection_Json.Pagination))
            {
                return this.Pagination;
            }
            // long is separate from int; a value above Int32.MaxValue, for example 3000000000,
            // fits only members typed long.
            if (type == typeof(long))
            {
                return this.Int64;
            }
            if (type == typeof(global::Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))
            {
                return this.Error;
            }
            // Action and its Field list belong to the library's Mustache namespace and are
            // unrelated to the workflow run action DTOs further down, which match their own types.
            if (type == typeof(global::Gallerel.Libraries.Models.Generic.Mustache.Actions.Action))
            {
                return this.Action;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Libraries.Models.Generic.Mustache.Fields.Field>))
            {
                return this.ListField;
            }
            if (type == typeof(global::Gallerel.Libraries.Models.Generic.Mustache.Fields.Field))
            {
                return this.Field;
            }
            if (type == typeof(global::Gallerel.Libraries.Models.Generic.Mustache.Fields.FieldType))
            {
                return this.FieldType;
            }
            if (type == typeof(global::Gallerel.Libraries.Models.Generic.AutoFields.RemoteConfiguration))
            {
                return this.RemoteConfiguration;
            }
            if (type == typeof(global::Gallerel.Libraries.Models.Generic.File.Transfer))
            {
                return this.Transfer;
            }
            // byte[] is written as a Base64 string rather than a JSON array of numbers, so the
            // three bytes 1, 2, 3 become "AQID".
            if (type == typeof(byte[]))
            {
                return this.ByteArray;
            }
            if (type == typeof(global::Gallerel.Libraries.Models.Generic.File.FileFormat))
            {
                return this.FileFormat;
            }
            // SettingsModel is a root; the subscription, Event Hub, resource group, tracking,
            // filter and workflow configuration types checked through LookBackTimeSpanEnum all sit
            // after it.
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.SettingsModel))
            {
                return this.SettingsModel;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.SubscriptionSettings>))
            {
                return this.ListSubscriptionSettings;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.SubscriptionSettings))
            {
                return this.SubscriptionSettings;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.EventHubSettings>))
            {
                return this.ListEventHubSettings;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.EventHubSettings))
            {
                return this.EventHubSettings;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ResourceGroupSettings>))
            {
                return this.ListResourceGroupSettings;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ResourceGroupSettings))
            {
                return this.ResourceGroupSettings;
            }
            // Because matching is exact, a request for a class derived from LogSettingsBase does
            // not reach this branch; it needs its own check or it returns null.
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogSettingsBase))
            {
                return this.LogSettingsBase;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.TrackingSettings))
            {
                return this.TrackingSettings;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ActionFilterSetting>))
            {
                return this.ListActionFilterSetting;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ActionFilterSetting))
            {
                return this.ActionFilterSetting;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogicAppsRunsFilter>))
            {
                return this.ListLogicAppsRunsFilter;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.LogicAppsRunsFilter))
            {
                return this.LogicAppsRunsFilter;
            }
            // LogSettings in the Subscription namespace is a different class from LogSettingsDto
            // and LogSettingsBase above, so it has its own entry.
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.LogSettings))
            {
                return this.LogSettings;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.WorkflowConfiguration))
            {
                return this.WorkflowConfiguration;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.ExcludeFilter>))
            {
                return this.ListExcludeFilter;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.ExcludeFilter))
            {
                return this.ExcludeFilter;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.SpecificWorkflowSetting>))
            {
                return this.ListSpecificWorkflowSetting;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.SpecificWorkflowSetting))
            {
                return this.SpecificWorkflowSetting;
            }
            // Nullable<DateTime> has its own metadata, which writes null for an empty value and
            // otherwise handles the contained DateTime.
            if (type == typeof(global::System.Nullable<global::System.DateTime>))
            {
                return this.NullableDateTime;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription.LookBackTimeSpanEnum))
            {
                return this.LookBackTimeSpanEnum;
            }
            // SettingsJsonModel is a second settings root next to SettingsModel; Logging and
            // GallerelLogLevel are checked right after it.
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.SettingsJsonModel))
            {
                return this.SettingsJsonModel;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.Logging))
            {
                return this.Logging;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.GallerelLogLevel))
            {
                return this.GallerelLogLevel;
            }
            // The locations response is followed by its LocationDto list and item, the metadata
            // type and the paired-region list and item.
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiLocationsResponse))
            {
                return this.AzureApiLocationsResponse;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationDto>))
            {
                return this.ListLocationDto;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationDto))
            {
                return this.LocationDto;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto))
            {
                return this.LocationMetadataDto;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationPairedRegionDto>))
            {
                return this.ListLocationPairedRegionDto;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationPairedRegionDto))
            {
                return this.LocationPairedRegionDto;
            }
            // Items of this response reuse the DiagnosticSettingsResourceDto entry near the top;
            // only the list wrapper List<DiagnosticSettingsResourceDto> needs a new branch here.
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureDiagnosticSettingsResourceResponse))
            {
                return this.AzureDiagnosticSettingsResourceResponse;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.DiagnosticSettingsResourceDto>))
            {
                return this.ListDiagnosticSettingsResourceDto;
            }
            // Standard workflow types are separate classes from the WorkflowDTO family checked
            // earlier and do not share its metadata.
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiStandardWorkflowResponse))
            {
                return this.AzureApiStandardWorkflowResponse;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto>))
            {
                return this.ListStandardWorkFlowDto;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto))
            {
                return this.StandardWorkFlowDto;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkflowProperties))
            {
                return this.StandardWorkflowProperties;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Health))
            {
                return this.Health;
            }
            // Batch request side: the request envelope, its Request list and item, Content and
            // ContentOptions. The response side sits at BatchResponsesList near the end.
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiBatchRequest))
            {
                return this.AzureApiBatchRequest;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request>))
            {
                return this.ListRequest;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Request))
            {
                return this.Request;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Content))
            {
                return this.Content;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ContentOptions))
            {
                return this.ContentOptions;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AppSettingsDTO))
            {
                return this.AppSettingsDTO;
            }
            // The agent's ApiCollectionDto family mirrors the library ApiCollection types above by
            // name but matches only its own Dto classes.
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.ApiCollectionDto))
            {
                return this.ApiCollectionDto;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.CollectionDto))
            {
                return this.CollectionDto;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.ItemDto>))
            {
                return this.ListItemDto;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.ItemDto))
            {
                return this.ItemDto;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.LinkDto>))
            {
                return this.ListLinkDto;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.LinkDto))
            {
                return this.LinkDto;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.TemplateDto))
            {
                return this.TemplateDto;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.PaginationDto))
            {
                return this.PaginationDto;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.ErrorDto))
            {
                return this.ErrorDto;
            }
            // WorkflowRunDTO is a root; run properties, correlation, error, trigger, content link,
            // hash, link metadata and version types follow it.
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunDTO))
            {
                return this.WorkflowRunDTO;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO))
            {
                return this.WorkflowRunPropertiesDTO;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.CorrelationDTO))
            {
                return this.CorrelationDTO;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SimpleErrorDTO))
            {
                return this.SimpleErrorDTO;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesTriggerDTO))
            {
                return this.WorkflowRunPropertiesTriggerDTO;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ContentLinkDTO))
            {
                return this.ContentLinkDTO;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ContentHashDTO))
            {
                return this.ContentHashDTO;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ContentLinkMetadataDTO))
            {
                return this.ContentLinkMetadataDTO;
            }
            // A request for int? matches only here, not the int branch; this metadata accepts a
            // JSON null as well as a number.
            if (type == typeof(global::System.Nullable<int>))
            {
                return this.NullableInt32;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowVersionDTO))
            {
                return this.WorkflowVersionDTO;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowVersionPropertiesDTO))
            {
                return this.WorkflowVersionPropertiesDTO;
            }
            // A JSON object whose property names become string keys and whose values bind to
            // WorkflowRunActionPropertiesDTO; for example {"step1": {...}} yields one entry keyed
            // "step1".
            if (type == typeof(global::System.Collections.Generic.Dictionary<string, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO>))
            {
                return this.DictionaryStringWorkflowRunActionPropertiesDTO;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO))
            {
                return this.WorkflowRunActionPropertiesDTO;
            }
            // Values of Dictionary<string, object> are typed object, so on reading each value
            // arrives as a JsonElement, as with List<object>.
            if (type == typeof(global::System.Collections.Generic.Dictionary<string, object>))
            {
                return this.DictionaryStringObject;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ActionCorrelationDTO))
            {
                return this.ActionCorrelationDTO;
            }
            // The repetition response is followed by its list, item, properties and repetition
            // index entries.
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiWorkflowRunActionRepetitionResponse))
            {
                return this.AzureApiWorkflowRunActionRepetitionResponse;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionRepetitionDTO>))
            {
                return this.ListWorkflowRunActionRepetitionDTO;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionRepetitionDTO))
            {
                return this.WorkflowRunActionRepetitionDTO;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionRepetitionPropertiesDTO))
            {
                return this.WorkflowRunActionRepetitionPropertiesDTO;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.RepetitionIndexDTO>))
            {
                return this.ListRepetitionIndexDTO;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.RepetitionIndexDTO))
            {
                return this.RepetitionIndexDTO;
            }
            // BatchResponsesList is a root; its BatchResponse list and item complete the batch
            // response side.
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponsesList))
            {
                return this.BatchResponsesList;
            }
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponse>))
            {
                return this.ListBatchResponse;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.BatchResponse))
            {
                return this.BatchResponse;
            }
            // WorkflowRuntimeLog is a root; its properties, resource, correlation and Api types
            // follow.
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLog))
            {
                return this.WorkflowRuntimeLog;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties))
            {
                return this.WorkflowRuntimeLogProperties;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource))
            {
                return this.EventHubResource;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Correlation))
            {
                return this.Correlation;
            }
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Api))
            {
                return this.Api;
            }
            // Only this closed form of EventHubRecords is registered; EventHubRecords with any
            // other type argument is a different Type and falls through to null.
            if (type == typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubRecords<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLog>))
            {
                return this.EventHubRecordsWorkflowRuntimeLog;
            }
            // The same closed List type named in the class attributes; List of any other log type
            // returns null.
            if (type == typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLog>))
            {
                return this.ListWorkflowRuntimeLog;
            }
            if (type == typeof(global::System.Text.Json.JsonElement))
            {
                return this.JsonElement;
            }
            // Reached when none of the 157 checks matched. A null argument also ends here, since
            // every == comparison against null is false, so the method returns null instead of
            // throwing.
            return null;
        }
    }
}
