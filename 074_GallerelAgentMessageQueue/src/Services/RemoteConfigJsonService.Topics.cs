/*
 * Builds the form schema for the Service Bus topic thresholds tab of the remote configuration
 * editor as lists of ISchema objects. GetTopicThresholdsTab puts together the top-level list from
 * four parts: an enable checkbox, a tabs container filled by GetTopicDefaultsFields and
 * GetSubscriptionDefaultsFields, a repeat of specific topics, and a repeat of topic filters. Each
 * specific topic row is an accordion that nests a further repeat of subscriptions, whose accordion
 * comes from RepeatSpecificSubscriptionInTopicSBSettingsSchema. Every method is static and creates
 * new schema objects on each call; the only value they share is TestIdPrefix, which starts every
 * test id. Field names and heading expressions are paths into Settings.Monitoring.ServiceBuses, so
 * renaming a settings property means editing the matching strings here.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;

namespace Gallerel.Agent.MessageQueue.Services;

/// <summary>
/// Defines the remote config JSON service implementation.
/// </summary>
public partial class RemoteConfigJsonService : IRemoteConfigJsonService
{
    /// <summary>
    /// Builds the two accordion templates first, because the repeat entries in the returned list
    /// take them as their children. Both accordion headings read $parent.$index as the enclosing
    /// ServiceBuses row and $index as the row inside their own repeat. They therefore only resolve
    /// when the repeat sits one level below a ServiceBuses repeat.
    /// </summary>
    private static List<ISchema> GetTopicThresholdsTab()
    {
        // Accordion: ServiceBus Specific Topics
        var accordion_servicebuses_specifictopics = new SchemaContainersWithTestId(
            ContainerType.Accordion,
            TestIdPrefix + "monitoring-accordion-servicebuses-specifictopics"
        );
        // The count fields WarningLimit and ErrorLimit are shown and required only when
        // EvaluationType is Fixed or AgentDowntime, and they accept 0 to int.MaxValue. The quota
        // fields are tied to Percent or AgentDowntime and accept 0 to 100. For example, choosing
        // Percent shows only the two quota fields, while AgentDowntime shows all four. The enum
        // values are cast to int and then to strings so they can be compared with the select's
        // value. The "(key*1)" option expression multiplies each key by one to turn it from a
        // string into a number. The two TimeSpan fields are plain required text whatever type is
        // selected. Each new subscription row starts with Fixed evaluation, zero limits,
        // one-minute spans, delivery-count evaluation None and delivery counts of 5 and 8.
        accordion_servicebuses_specifictopics.AddSchemaInContainer(
            "accordion-servicebus-specifictopics",
            "<span><i class=\"far fa-fw fa-list\" title=\"ServiceBus Specific Topic\"></i></span> {{$AutoField.this.Settings.Monitoring.ServiceBuses[$parent.$index].SpecificTopics[$index].ServiceBusName}} | {{$AutoField.this.Settings.Monitoring.ServiceBuses[$parent.$index].SpecificTopics[$index].TopicName}}",
            [
                new SchemaInputAttrMsgsWithTestId(
                    "ServiceBusName",
                    FieldType.text,
                    "Service Bus Namespace",
                    "Provide the name of the Service Bus Namespace",
                    new AttributeRequired() { Required = true },
                    new MessageRequired(),
                    TestIdPrefix + "servicebuses-specifictopics-servicebusname"),
                new SchemaInputAttrMsgsWithTestId(
                    "TopicName",
                    FieldType.text,
                    "Topic Name",
                    "Provide the exact name of the {messagingSystemType}. Update this configuration if the {messagingSystemType} name changes",
                    new AttributeRequired() { Required = true },
                    new MessageRequired(),
                    TestIdPrefix + "servicebuses-specifictopics-topicname"),
                new SchemaInputAttrMsgsWithTestId(
                    "Description",
                    FieldType.TextArea,
                    "Description",
                    "Provide a short description for this configuration",
                    new AttributeRequired() { Required = false },
                    new MessageRequired(),
                    TestIdPrefix + "servicebuses-specifictopics-description"),
                new SchemaSelectAttrMsgs(
                    "EvaluationType",
                    "Count Evaluation Type",
                    "The type of monitoring and evaluation being utilized for the Topic",
                    "(key*1) as value for (key,value) in $AutoField.values.EvaluationType",
                    new AttributeRequired() { Required = true },
                    new MessageRequired() { Required = "Please select an evaluation type" }),
                new SchemaInputAttrMsgsWithTestId(
                    "WarningLimit",
                    FieldType.Number,
                    "Warning Count",
                    "The number of messages to exceed on the queue to trigger a Warning alert",
                    new AttrShowRequiredMaxMinOnSelect("EvaluationType", ((int)EvaluationType.Fixed).ToString(), ((int)EvaluationType.AgentDowntime).ToString()) { Min = 0, Max = int.MaxValue },
                    new MessageRequired() { Required = "Warning Count is mandatory." },
                    TestIdPrefix + "servicebuses-specifictopics-warningdepth"),
                new SchemaInputAttrMsgsWithTestId(
                    "ErrorLimit",
                    FieldType.Number,
                    "Error Count",
                    "The number of messages to exceed on the Queue to trigger an Error alert",
                    new AttrShowRequiredMaxMinOnSelect("EvaluationType", ((int)EvaluationType.Fixed).ToString(), ((int)EvaluationType.AgentDowntime).ToString()) { Min = 0, Max = int.MaxValue },
                    new MessageRequired() { Required = "Error Count is mandatory." },
                    TestIdPrefix + "servicebuses-specifictopics-errordepth"),
                new SchemaInputAttrMsgsWithTestId(
                    "WarningQuota",
                    FieldType.Number,
                    "Warning Count Limit %",
                    "The percentage of messages to exceed on the Topic to trigger a Warning alert",
                    new AttrShowRequiredMaxMinOnSelect("EvaluationType", ((int)EvaluationType.Percent).ToString(), ((int)EvaluationType.AgentDowntime).ToString()) { Min = 0, Max = 100 },
                    new MessageRequired() { Required = "Warning quota is mandatory." },
                    TestIdPrefix + "servicebuses-specifictopics-warningquota"),
                new SchemaInputAttrMsgsWithTestId(
                    "ErrorQuota",
                    FieldType.Number,
                    "Error Count Limit %",
                    "The percentage of messages to exceed on the Topic to trigger an Error alert",
                    new AttrShowRequiredMaxMinOnSelect("EvaluationType", ((int)EvaluationType.Percent).ToString(), ((int)EvaluationType.AgentDowntime).ToString()) { Min = 0, Max = 100 },
                    new MessageRequired() { Required = "Error quota is mandatory." },
                    TestIdPrefix + "servicebuses-specifictopics-errorquota"),
                new SchemaInputAttrMsgsWithTestId(
                    "WarningTimeSpan",
                    FieldType.text,
                    "Warning TimeSpan",
                    "The age of the first message on the Topic to trigger a Warning alert",
                    new AttributeRequired() { Required = true },
                    new MessageRequired() { Required = "Warning TimeSpan is mandatory." },
                    TestIdPrefix + "servicebuses-specifictopics-warningage"),
                new SchemaInputAttrMsgsWithTestId(
                    "ErrorTimeSpan",
                    FieldType.text,
                    "Error TimeSpan",
                    "The age of the first message on the Topic to trigger an Error alert",
                    new AttributeRequired() { Required = true },
                    new MessageRequired() { Required = "Error TimeSpan is mandatory." },
                    TestIdPrefix + "servicebuses-specifictopics-errorage"),
                new SchemaRepeatWithTestId(
                    repeatProperty: "SpecificTopicSubscriptions",
                    label: "Specific Subscription Settings",
                    description: "List of Subscriptions with specific settings",
                    children: RepeatSpecificSubscriptionInTopicSBSettingsSchema(),
                    defaultValue: new SpecificTopicSubscription()
                    {
                        SubscriptionName = string.Empty,
                        ServiceBusName = string.Empty,
                        TopicName = string.Empty,
                        Description = string.Empty,
                        ErrorLimit = 0,
                        WarningLimit = 0,
                        ErrorTimeSpan = System.TimeSpan.FromMinutes(1.0),
                        WarningTimeSpan = System.TimeSpan.FromMinutes(1.0),
                        EvaluationType = EvaluationType.Fixed,
                        DeliveryCountEvaluationType = EvaluationType.None,
                        ErrorDeliveryCount = 8,
                        WarningDeliveryCount = 5
                    },
                    testId: TestIdPrefix + "servicebuses-specifictopics-specificsubscription")
            ]);

        // Accordion: ServiceBus Topic Exclude Filter
        var accordion_servicebuses_topicexcludefilter = new SchemaContainersWithTestId(
            ContainerType.Accordion,
            TestIdPrefix + "monitoring-accordion-servicebuses-topicexcludefilter"
        );
        // The filter accordion heading shows the red ban icon only while the row's Enabled flag is
        // false, so disabled filters stay listed but are marked. The Filter field is always
        // required, whether the row is enabled or not. The checkbox uses the override schema type
        // rather than a plain input, which suits a boolean setting. New filter rows are created
        // enabled by the repeat's defaultValue further down this method.
        accordion_servicebuses_topicexcludefilter.AddSchemaInContainer(
            "accordion-servicebuses-topicexcludefilter",
            "<span ng-show=\"!$AutoField.this.Settings.Monitoring.ServiceBuses[$parent.$index].TopicExcludeFilter[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> <span><i class=\"far fa-fw fa-list\" title=\"ServiceBus Exclude Topic Filter\"></i></span> {{$AutoField.this.Settings.Monitoring.ServiceBuses[$parent.$index].TopicExcludeFilter[$index].Filter}}",
            [
                new SchemaCheckboxOverrideWithTestId(
                    "Enabled",
                    "Enabled",
                    "When checked, this filter is active and will be applied.",
                    TestIdPrefix + "servicebus-topicexcludefilter-enabled"),
                new SchemaInputAttrMsgsWithTestId(
                    "Filter",
                    FieldType.text,
                    "Filter Expression",
                    "RegEx pattern for filtering. Prefix with '!' to INCLUDE only matching names, otherwise EXCLUDE matching names. Case insensitive.",
                    new AttributeRequired() { Required = true },
                    new MessageRequired(),
                    TestIdPrefix + "servicebuses-topicexcludefilter-filter"),
            ]);

        // Tabs for Default Threshold Settings for Topics and Subscriptions
        var defaultthresholds_tabs = new SchemaContainersWithTestId(
            ContainerType.Tabs,
            TestIdPrefix + "tabs-defaultthresholds"
        );
        // Adds the topic defaults tab to the tabs container. Its fields use dotted names such as
        // TopicDefault.EvaluationType, which address a nested TopicDefault object rather than a
        // flat property. Changing the structure of TopicDefault means renaming these fields as
        // well.
        defaultthresholds_tabs.AddSchemaInContainer("tabTopicDefaults", "<i class=\"far fa-sliders\"></i> Topic Defaults", GetTopicDefaultsFields());
        // Adds the subscription defaults tab, whose fields all live under
        // TopicSubscriptionDefault. These defaults are edited separately from the topic defaults
        // in the first tab.
        defaultthresholds_tabs.AddSchemaInContainer("tabSubscriptionDefaults", "<i class=\"far fa-sliders\"></i> Topic Subscription Defaults", GetSubscriptionDefaultsFields());

        // The tab is made of four entries in a fixed order: the topic-monitoring checkbox, the
        // defaults tabs, the SpecificTopics repeat and the TopicExcludeFilter repeat. The repeat
        // property names must match the list properties on each ServiceBuses entry, because the
        // accordion headings index into those same paths. A new specific topic starts with Percent
        // evaluation, so at first only its quota fields show. Its WarningLimit of 100 and
        // ErrorLimit of 500 stay hidden until a count-based type is chosen. A new filter row
        // starts with Enabled set to true.
        return
        [
            new SchemaCheckboxOverrideWithTestId("EnabledTopicMonitoring", "Enable Topic Monitoring", "Enable monitoring for Service Bus Topics", TestIdPrefix + "servicebuses-enabledtopicmonitoring"),
            defaultthresholds_tabs,
            new SchemaRepeatWithTestId(
                repeatProperty: "SpecificTopics",
                label: "Specific Topics Settings",
                description: "List of specific topic configurations. These topics do not use global settings",
                children: [accordion_servicebuses_specifictopics],
                defaultValue: new SpecificTopic()
                {
                    TopicName = string.Empty,
                    EvaluationType = EvaluationType.Percent,
                    WarningLimit = 100,
                    ErrorLimit = 500,
                },
                testId: TestIdPrefix + "servicebuses-specifictopics"),
            new SchemaRepeatWithTestId(
                repeatProperty: "TopicExcludeFilter",
                label: "Topic Filters",
                description: "RegEx pattern for filtering topics. Prefix with '!' to INCLUDE only matching names, otherwise EXCLUDE matching names. Examples: '^SYSTEM\\.' excludes items starting with SYSTEM. '^(?!PROD)' includes only items starting with PROD. Case insensitive.",
                children: [accordion_servicebuses_topicexcludefilter],
                defaultValue: new ExcludeFilter()
                {
                    Enabled = true,
                },
                testId: TestIdPrefix + "servicebuses-topicexcludefilter"),
        ];
    }

    /// <summary>
    /// Returns the topic default fields, which offer only quota-based limits with no count fields.
    /// The select takes its options from SimpleEvaluationTypePercent rather than the full
    /// EvaluationType list. The two quota inputs are shown and required only when Percent or
    /// AgentDowntime is selected, and they accept 0 to 100. These use SchemaInputAttrMsgs, not the
    /// WithTestId variants, so they carry no test ids.
    /// </summary>
    private static List<ISchema> GetTopicDefaultsFields()
    {
        // The select is listed before the quotas because both quota attributes name
        // TopicDefault.EvaluationType as the field they depend on. If that path is renamed, the
        // dependent attributes must change with it.
        return
            [
                new SchemaSelectAttrMsgs(
                    "TopicDefault.EvaluationType",
                    "Topic Count Evaluation Type",
                    "The type of monitoring and evaluation being utilized for the Topic",
                    "(key*1) as value for (key,value) in $AutoField.values.SimpleEvaluationTypePercent",
                    new AttributeRequired() { Required = true },
                    new MessageRequired() { Required = "Please select an evaluation type" }),

                new SchemaInputAttrMsgs(
                    "TopicDefault.WarningQuota",
                    FieldType.Number,
                    "Topic Warning Count Limit %",
                    "Set the threshold quota value in percentage (0-100)",
                    new AttrShowRequiredMaxMinOnSelect("TopicDefault.EvaluationType", ((int)EvaluationType.Percent).ToString(), ((int)EvaluationType.AgentDowntime).ToString()) { Min = 0, Max = 100 },
                    new MessageRequired() { Required = "Topic Warning quota is mandatory." }),
                new SchemaInputAttrMsgs(
                    "TopicDefault.ErrorQuota",
                    FieldType.Number,
                    "Topic Error Count Limit %",
                    "Set the threshold quota value in percentage (0-100)",
                    new AttrShowRequiredMaxMinOnSelect("TopicDefault.EvaluationType", ((int)EvaluationType.Percent).ToString(), ((int)EvaluationType.AgentDowntime).ToString()) { Min = 0, Max = 100 },
                    new MessageRequired() { Required = "Topic Error quota is mandatory." }),
            ];
    }

    /// <summary>
    /// Returns the subscription default fields, which cover count limits, quota limits, message-age
    /// spans, auto-forward handling and delivery-count thresholds. The count and quota inputs
    /// follow the same rules as on a specific topic: Fixed or AgentDowntime for counts from 0 to
    /// int.MaxValue, and Percent or AgentDowntime for quotas from 0 to 100. Test ids here have no
    /// "specifictopics" segment, which tells them apart from the per-topic inputs.
    /// </summary>
    private static List<ISchema> GetSubscriptionDefaultsFields()
    {
        // The two TimeSpan inputs are free text, and their help text gives the expected
        // days.hours:minutes:seconds format, for example 7.12:30:59. The auto-forward select is
        // required. The delivery-count select is optional and has an empty required message, so it
        // can be left unset. The two delivery-count inputs depend on DeliveryCountEvaluationType,
        // not EvaluationType, and are shown only for Fixed. For example, choosing None for
        // delivery count hides both inputs whatever the count evaluation type is.
        return
            [
                new SchemaSelectAttrMsgs(
                    "TopicSubscriptionDefault.EvaluationType",
                    "Count Evaluation Type",
                    "The type of monitoring and evaluation being utilized for the Topic",
                    "(key*1) as value for (key,value) in $AutoField.values.EvaluationType",
                    new AttributeRequired() { Required = true },
                    new MessageRequired() { Required = "Please select an evaluation type" }),
                new SchemaInputAttrMsgsWithTestId(
                    "TopicSubscriptionDefault.WarningLimit",
                    FieldType.Number,
                    "Warning Count (default)",
                    "The number of messages to exceed on the queue to trigger a Warning alert",
                    new AttrShowRequiredMaxMinOnSelect("TopicSubscriptionDefault.EvaluationType", ((int)EvaluationType.Fixed).ToString(), ((int)EvaluationType.AgentDowntime).ToString()) { Min = 0, Max = int.MaxValue },
                    new MessageRequired() { Required = "Subscription Warning Count (default) is mandatory." },
                    TestIdPrefix + "servicebuses-warninglimit"),
                new SchemaInputAttrMsgsWithTestId(
                    "TopicSubscriptionDefault.ErrorLimit",
                    FieldType.Number,
                    "Error Count (default)",
                    "The number of messages to exceed on the Queue to trigger an Error alert",
                    new AttrShowRequiredMaxMinOnSelect("TopicSubscriptionDefault.EvaluationType", ((int)EvaluationType.Fixed).ToString(), ((int)EvaluationType.AgentDowntime).ToString()) { Min = 0, Max = int.MaxValue },
                    new MessageRequired() { Required = "Subscription Error Count (default) is mandatory." },
                    TestIdPrefix + "servicebuses-errorlimit"),
                new SchemaInputAttrMsgsWithTestId(
                    "TopicSubscriptionDefault.WarningQuota",
                    FieldType.Number,
                    "Warning Count Limit %",
                    "Set the threshold quota value in percentage (0-100)",
                    new AttrShowRequiredMaxMinOnSelect("TopicSubscriptionDefault.EvaluationType", ((int)EvaluationType.Percent).ToString(), ((int)EvaluationType.AgentDowntime).ToString()) { Min = 0, Max = 100 },
                    new MessageRequired() { Required = "Warning quota is mandatory." },
                    TestIdPrefix + "servicebuses-warningquota"),
                new SchemaInputAttrMsgsWithTestId(
                    "TopicSubscriptionDefault.ErrorQuota",
                    FieldType.Number,
                    "Error Count Limit %",
                    "Set the threshold quota value in percentage (0-100)",
                    new AttrShowRequiredMaxMinOnSelect("TopicSubscriptionDefault.EvaluationType", ((int)EvaluationType.Percent).ToString(), ((int)EvaluationType.AgentDowntime).ToString()) { Min = 0, Max = 100 },
                    new MessageRequired() { Required = "Error quota is mandatory." },
                    TestIdPrefix + "servicebuses-errorquota"),
                new SchemaInputAttrMsgsWithTestId(
                    "TopicSubscriptionDefault.WarningTimeSpan",
                    FieldType.text,
                    "Subscription Warning TimeSpan (default)",
                    "The longest allowed timespan for the first message of the Topic (days.hours:minutes:seconds e.g 7.12:30:59)",
                    new AttributeRequired() { Required = true },
                    new MessageRequired() { Required = "This field is required" },
                    TestIdPrefix + "servicebuses-warningtimespan"),
                new SchemaInputAttrMsgsWithTestId(
                    "TopicSubscriptionDefault.ErrorTimeSpan",
                    FieldType.text,
                    "Error TimeSpan (default)",
                    "The longest allowed timespan for the first message of the Topic (days.hours:minutes:seconds e.g 7.12:30:59)",
                    new AttributeRequired() { Required = true },
                    new MessageRequired() { Required = "This field is required" },
                    TestIdPrefix + "servicebuses-errortimespan"),
                new SchemaSelectAttrMsgs(
                    "TopicSubscriptionDefault.AutoForwardLevel",
                    "Auto-forwarding evaluation (default)",
                    "How an auto-forwarding topic subscription is evaluated when active messages remain. Messages should drain to the forwarding target, so any that linger may indicate the target is unavailable. A quota, dead-letter, or configuration Error still takes precedence.",
                    "(key*1) as value for (key,value) in $AutoField.values.AutoForwardEvaluationType",
                    new AttributeRequired() { Required = true },
                    new MessageRequired() { Required = "Please select an auto-forwarding evaluation option" }),
                new SchemaSelectAttrMsgs(
                    "TopicSubscriptionDefault.DeliveryCountEvaluationType",
                    "Delivery Count Evaluation (default)",
                    "Enable or disable DeliveryCount threshold monitoring for subscriptions",
                    "(key*1) as value for (key,value) in $AutoField.values.DeliveryCountEvaluationType",
                    new AttributeRequired() { Required = false },
                    new MessageRequired() { Required = string.Empty }),
                new SchemaInputAttrMsgsWithTestId(
                    "TopicSubscriptionDefault.WarningDeliveryCount",
                    FieldType.Number,
                    "Delivery Count Warning (default)",
                    "The highest allowed delivery count of the oldest message.",
                    new AttrShowRequiredMaxMinOnSelect("TopicSubscriptionDefault.DeliveryCountEvaluationType", ((int)EvaluationType.Fixed).ToString()) { Min = 0, Max = int.MaxValue },
                    new MessageRequired(),
                    TestIdPrefix + "servicebuses-warningdeliverycount"),
                new SchemaInputAttrMsgsWithTestId(
                    "TopicSubscriptionDefault.ErrorDeliveryCount",
                    FieldType.Number,
                    "Delivery Count Error (default)",
                    "The highest allowed delivery count of the oldest message.",
                    new AttrShowRequiredMaxMinOnSelect("TopicSubscriptionDefault.DeliveryCountEvaluationType", ((int)EvaluationType.Fixed).ToString()) { Min = 0, Max = int.MaxValue },
                    new MessageRequired(),
                    TestIdPrefix + "servicebuses-errordeliverycount")
            ];
    }

    /// <summary>
    /// Builds the children for the SpecificTopicSubscriptions repeat inside each specific topic
    /// row. The result is a list with a single accordion whose fields come from
    /// GetRepeatSpecificSubscriptionInTopicServiceBusSchema.
    /// </summary>
    private static List<ISchema> RepeatSpecificSubscriptionInTopicSBSettingsSchema()
    {
        // Each subscription row in the repeat is wrapped in its own accordion, so subscriptions
        // can be expanded one at a time.
        var accordion_servicebuses_specificsubscriptions = new SchemaContainersWithTestId(
            ContainerType.Accordion,
            TestIdPrefix + "monitoring-accordion-servicebuses-specificsubscriptions"
            );

        // The field schemas are fetched once and handed to the accordion, so each call of this
        // method gets its own list.
        var schemas = GetRepeatSpecificSubscriptionInTopicServiceBusSchema();

        // The heading reaches up three levels. $parent.$parent.$index is the ServiceBuses row,
        // $parent.$index is the SpecificTopics row and $index is the subscription row. It shows
        // the topic's namespace and name next to the subscription name. If this repeat is moved to
        // another depth, the number of $parent steps must change to match.
        var heading = "Subscription: {{$AutoField.this.Settings.Monitoring.ServiceBuses[$parent.$parent.$index].SpecificTopics[$parent.$index].ServiceBusName}} | {{$AutoField.this.Settings.Monitoring.ServiceBuses[$parent.$parent.$index].SpecificTopics[$parent.$index].TopicName}} | {{$AutoField.this.Settings.Monitoring.ServiceBuses[$parent.$parent.$index].SpecificTopics[$parent.$index].SpecificTopicSubscriptions[$index].SubscriptionName}}";

        // The accordion id is fixed and does not include the row index, so every subscription row
        // gets the same container id.
        accordion_servicebuses_specificsubscriptions.AddSchemaInContainer(
            "accordion-servicebuses-specificsubscriptions",
            heading,
            schemas);

        // Returned as a one-element list because the repeat's children parameter takes a list of
        // schemas.
        return [accordion_servicebuses_specificsubscriptions];
    }
}
