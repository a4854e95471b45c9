/*
 * Describes, as lists of schema objects, the remote-configuration form for MSMQ and ActiveMQ
 * monitoring. Each entry pairs a model key with a label, help text, validation attributes and, on
 * most inputs, a test id built from TestIdPrefix. The MSMQ methods return separate field groups
 * for queue-wide count and percentage thresholds, journal thresholds, per-queue entries and
 * exclude filters; the per-queue group nests its two threshold groups inside a tab container.
 * SettingsMonitoringActiveMqConfigurationUI puts four ActiveMQ tabs into a tab container, places
 * that in an accordion whose header reads the current broker, and wraps it in a repeat bound to
 * Settings.Monitoring.ActiveMQs. The methods shown build new schema objects on every call and keep
 * no state of their own.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Containers;
using Gallerel.Libraries.Agent.AutoFields.Containers.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;
using Gallerel.Libraries.Agent.Settings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace Gallerel.Agent.MessageQueue.Services;

/// <summary>
/// Provides values for Remote Config of this Agent.
/// </summary>
public partial class RemoteConfigJsonService : IRemoteConfigJsonService
{
    #region Schema and UI

    /// <summary>
    /// Gets the schema for MSMQ message queue threshold settings.
    /// </summary>
    /// <returns>A list of schemas defining the MSMQ message queue threshold configuration.</returns>
    private static List<ISchema> GetMsmqMessageQueueThresholdsSchema()
    {
        // Five fields: one select, then four numeric limits keyed to it. The select's AngularJS
        // options expression reads $AutoField.values.EvaluationType and uses key*1, so each chosen
        // value is a number rather than the object key string. The dependent attributes receive
        // the enum values as invariant-culture strings, so a member whose value is 2 always
        // reaches them as "2", whatever the server culture.
        return
        [
            new SchemaSelectAttrMsgs("EvaluationType",
                "Count Evaluation Type",
                "The type of evaluation to use",
                "(key*1) as value for (key,value) in $AutoField.values.EvaluationType",
                new AttributeRequired
                {
                    Required = true
                },
                new MessageRequired
                {
                    Required = "Please select an evaluation type."
                }),

            new SchemaInputAttrMsgsWithTestId("WarningLimit",
                FieldType.Number,
                "Warning Count",
                "The number of messages to go above on the queue to trigger a Warning alert",
                new AttrShowRequiredMaxMinOnSelect("EvaluationType",
                    ((int)AutoFields.Enums.TriStateEvaluationType.MessageCountEvaluation).ToString(CultureInfo.InvariantCulture),
                    ((int)AutoFields.Enums.TriStateEvaluationType.MessageCountAndPercentageQuotaEvaluation).ToString(CultureInfo.InvariantCulture))
                {
                    // Count limits range from 0 to int.MaxValue. WarningLimit is tied to the
                    // count-only and the combined count-and-percentage evaluation types, the two
                    // selections whose names include a message count.
                    Min = 0,
                    Max = int.MaxValue
                },
                new MessageRequired
                {
                    Required = "Warning Count is mandatory."
                },
                $"{TestIdPrefix}msmq-warninglimit"),

            new SchemaInputAttrMsgsWithTestId("ErrorLimit",
                FieldType.Number,
                "Error Count",
                "The number of messages to go above on the queue to trigger an Error alert",
                new AttrShowRequiredMaxMinOnSelect("EvaluationType",
                    ((int)AutoFields.Enums.TriStateEvaluationType.MessageCountEvaluation).ToString(CultureInfo.InvariantCulture),
                    ((int)AutoFields.Enums.TriStateEvaluationType.MessageCountAndPercentageQuotaEvaluation).ToString(CultureInfo.InvariantCulture))
                {
                    // ErrorLimit carries the same two evaluation values and range as WarningLimit.
                    // This schema sets no rule relating ErrorLimit to WarningLimit, so either may
                    // be larger.
                    Min = 0,
                    Max = int.MaxValue
                },
                new MessageRequired
                {
                    Required = "Error Count is mandatory."
                },
                $"{TestIdPrefix}msmq-errorlimit"),

            new SchemaInputAttrMsgsWithTestId("WarningQuota",
                FieldType.Number,
                "Warning Limit %",
                "The percentage of messages to go above on the queue to trigger a Warning alert",
                new AttrShowRequiredMaxMinOnSelect("EvaluationType",
                    ((int)AutoFields.Enums.TriStateEvaluationType.MessagePercentageQuotaEvaluation).ToString(CultureInfo.InvariantCulture),
                    ((int)AutoFields.Enums.TriStateEvaluationType.MessageCountAndPercentageQuotaEvaluation).ToString(CultureInfo.InvariantCulture))
                {
                    // Percentages range from 0 to 100. WarningQuota is tied to the percentage-only
                    // and combined types. With the combined type selected, all four limit fields
                    // share that selection; the count-only type matches only the two count fields.
                    Min = 0,
                    Max = 100
                },
                new MessageRequired
                {
                    Required = "Warning quota is mandatory."
                },
                $"{TestIdPrefix}msmq-warningquota"),

            new SchemaInputAttrMsgsWithTestId("ErrorQuota",
                FieldType.Number,
                "Error Limit %",
                "The percentage of messages to go above on the queue to trigger an Error alert",
                new AttrShowRequiredMaxMinOnSelect("EvaluationType",
                    ((int)AutoFields.Enums.TriStateEvaluationType.MessagePercentageQuotaEvaluation).ToString(CultureInfo.InvariantCulture),
                    ((int)AutoFields.Enums.TriStateEvaluationType.MessageCountAndPercentageQuotaEvaluation).ToString(CultureInfo.InvariantCulture))
                {
                    // ErrorQuota mirrors WarningQuota. The four limit fields differ only in key,
                    // labels, messages and test id, so a change to the evaluation types has to be
                    // repeated in each attribute.
                    Min = 0,
                    Max = 100
                },
                new MessageRequired
                {
                    Required = "Error quota is mandatory."
                },
                $"{TestIdPrefix}msmq-errorquota")

        ];
    }

    /// <summary>
    /// Gets the schema for the MSMQ Journal thresholds.
    /// </summary>
    /// <returns>A list of schemas defining the Journal threshold configuration.</returns>
    private static List<ISchema> GetMsmqJournalThresholdsSchema()
    {
        // Journal group: its select reads SimpleEvaluationTypePercent rather than EvaluationType.
        // Both quota fields depend on the single value
        // SimpleEvaluationType.MessagePercentageQuotaEvaluation, so no count limit is offered for
        // the journal here. The Journal. prefix on each key, including the key each quota names in
        // its attribute, must stay in step with the select's key.
        return
        [
            new SchemaSelectAttrMsgs("Journal.EvaluationType",
                "Journal Evaluation Type",
                "The type of evaluation to use",
                "(key*1) as value for (key,value) in $AutoField.values.SimpleEvaluationTypePercent",
                new AttributeRequired
                {
                    Required = true
                },
                new MessageRequired
                {
                    Required = "Please select a journal evaluation type."
                }),

            new SchemaInputAttrMsgsWithTestId("Journal.WarningQuota",
                FieldType.Number,
                "Warning Limit %",
                "The percentage of messages to go above on the queue to trigger a Warning alert",
                new AttrShowRequiredMaxMinOnSelect("Journal.EvaluationType",
                    ((int)AutoFields.Enums.SimpleEvaluationType.MessagePercentageQuotaEvaluation).ToString(CultureInfo.InvariantCulture))
                {
                    // Only a percentage quota is offered. The attribute gets a single evaluation
                    // value, unlike the two-value attributes of the queue thresholds.
                    Min = 0,
                    Max = 100
                },
                new MessageRequired
                {
                    Required = "Journal Warning quota is mandatory."
                },
                $"{TestIdPrefix}msmq-journal-warningquota"),

            new SchemaInputAttrMsgsWithTestId("Journal.ErrorQuota",
                FieldType.Number,
                "Error Limit %",
                "The percentage of messages to go above on the queue to trigger an Error alert",
                new AttrShowRequiredMaxMinOnSelect("Journal.EvaluationType",
                    ((int)AutoFields.Enums.SimpleEvaluationType.MessagePercentageQuotaEvaluation).ToString(CultureInfo.InvariantCulture))
                {
                    // Uses the same 0 to 100 range and single evaluation value as
                    // Journal.WarningQuota, with its own test id.
                    Min = 0,
                    Max = 100
                },
                new MessageRequired
                {
                    Required = "Journal Error quota is mandatory."
                },
                $"{TestIdPrefix}msmq-journal-errorquota")
        ];
    }

    /// <summary>
    /// Gets the schema for MSMQ specific queue configurations.
    /// </summary>
    /// <returns>A list of schemas defining specific MSMQ queue configurations.</returns>
    private static List<ISchema> GetMsmqSpecificQueuesSchema()
    {
        // Create tab container with two tabs
        var thresholdsContainer = new SchemaContainersWithTestId(ContainerType.tab, $"{TestIdPrefix}msmq-specificqueue-tabs");
        // The tab container is built before the return so it can be placed as the last item of the
        // list. Its first tab holds the per-queue count and percentage thresholds.
        thresholdsContainer.AddSchemaInContainer("tabMsmqSpecificQueueMessageQueueThresholds", """<span><i class="far fa-fw fa-layer-group" title="Message queue thresholds"></i></span> Message Queue Thresholds""", GetMsmqSpecificQueueMessageQueueThresholdsSchema());
        // The second tab holds the per-queue journal thresholds, whose keys keep the Journal.
        // prefix inside the tab.
        thresholdsContainer.AddSchemaInContainer("tabMsmqSpecificQueueJournalThresholds", """<span><i class="far fa-fw fa-book" title="Journal thresholds"></i></span> Journal Thresholds""", GetMsmqSpecificQueueJournalThresholdsSchema());

        // Name is required; Description is optional and gets an empty MessageRequired. Both
        // timespans are required but typed as plain text. This schema attaches no range or format
        // check to them, so any non-empty string meets its rules.
        return
        [
            new SchemaInputAttrMsgsWithTestId("Name",
                FieldType.Text,
                "Name",
                "The exact name of the queue, if the actual queue changes name you need to change this configuration accordingly to match new configuration",
                new AttributeRequired
                {
                    Required = true
                },
                new MessageRequired
                {
                    Required = "Queue Name is mandatory."
                },
                $"{TestIdPrefix}msmq-specificqueue-name"),

            new SchemaInputAttrMsgsWithTestId("Description",
                FieldType.textarea,
                "Description",
                "User-friendly short description for this configuration",
                new AttributeRequired
                {
                    Required = false
                },
                new MessageRequired(),
                $"{TestIdPrefix}msmq-specificqueue-description"),

            new SchemaInputAttrMsgsWithTestId("WarningTimeSpan",
                FieldType.Text,
                "Warning TimeSpan",
                "The age of first message on the queue to trigger Warning alert",
                new AttributeRequired
                {
                    Required = true
                },
                new MessageRequired
                {
                    Required = "Warning TimeSpan is mandatory."
                },
                $"{TestIdPrefix}msmq-specificqueue-warningtimespan"),

            new SchemaInputAttrMsgsWithTestId("ErrorTimeSpan",
                FieldType.Text,
                "Error TimeSpan",
                "The age of first message on the queue to trigger Error alert",
                new AttributeRequired
                {
                    Required = true
                },
                new MessageRequired
                {
                    Required = "Error TimeSpan is mandatory."
                },
                $"{TestIdPrefix}msmq-specificqueue-errortimespan"),

            // Message Queue Thresholds in tab container
            thresholdsContainer

        ];
    }

    /// <summary>
    /// Gets the schema for the Message Queue thresholds within an MSMQ specific queue configuration.
    /// </summary>
    /// <returns>A list of schemas defining the Message Queue threshold configuration.</returns>
    private static List<ISchema> GetMsmqSpecificQueueMessageQueueThresholdsSchema()
    {
        // Differs from GetMsmqMessageQueueThresholdsSchema in one way: the select is not required
        // and has an empty MessageRequired, so a specific queue may leave its count evaluation
        // type unset. The keys are identical; only the test ids gain a specificqueue segment,
        // which keeps them distinct from the queue-wide ones.
        return
        [
            new SchemaSelectAttrMsgs("EvaluationType",
                "Count Evaluation Type",
                "The type of evaluation to use",
                "(key*1) as value for (key,value) in $AutoField.values.EvaluationType",
                new AttributeRequired
                {
                    Required = false
                },
                new MessageRequired()),

            new SchemaInputAttrMsgsWithTestId("WarningLimit",
                FieldType.Number,
                "Warning Count",
                "The number of messages to go above on the queue to trigger a Warning alert",
                new AttrShowRequiredMaxMinOnSelect("EvaluationType",
                    ((int)AutoFields.Enums.TriStateEvaluationType.MessageCountEvaluation).ToString(CultureInfo.InvariantCulture),
                    ((int)AutoFields.Enums.TriStateEvaluationType.MessageCountAndPercentageQuotaEvaluation).ToString(CultureInfo.InvariantCulture))
                {
                    // Uses the same 0 to int.MaxValue range and evaluation values as the
                    // queue-wide WarningLimit.
                    Min = 0,
                    Max = int.MaxValue
                },
                new MessageRequired
                {
                    Required = "Warning Count is mandatory."
                },
                $"{TestIdPrefix}msmq-specificqueue-warninglimit"),

            new SchemaInputAttrMsgsWithTestId("ErrorLimit",
                FieldType.Number,
                "Error Count",
                "The number of messages to go above on the queue to trigger an Error alert",
                new AttrShowRequiredMaxMinOnSelect("EvaluationType",
                    ((int)AutoFields.Enums.TriStateEvaluationType.MessageCountEvaluation).ToString(CultureInfo.InvariantCulture),
                    ((int)AutoFields.Enums.TriStateEvaluationType.MessageCountAndPercentageQuotaEvaluation).ToString(CultureInfo.InvariantCulture))
                {
                    // Uses the same range and evaluation values as the queue-wide ErrorLimit.
                    Min = 0,
                    Max = int.MaxValue
                },
                new MessageRequired
                {
                    Required = "Error Count is mandatory."
                },
                $"{TestIdPrefix}msmq-specificqueue-errorlimit"),

            new SchemaInputAttrMsgsWithTestId("WarningQuota",
                FieldType.Number,
                "Warning Limit %",
                "The percentage of messages to go above on the queue to trigger a Warning alert",
                new AttrShowRequiredMaxMinOnSelect("EvaluationType",
                    ((int)AutoFields.Enums.TriStateEvaluationType.MessagePercentageQuotaEvaluation).ToString(CultureInfo.InvariantCulture),
                    ((int)AutoFields.Enums.TriStateEvaluationType.MessageCountAndPercentageQuotaEvaluation).ToString(CultureInfo.InvariantCulture))
                {
                    // Uses the same 0 to 100 range as the queue-wide WarningQuota. The Required
                    // message texts are kept even though the select above is optional.
                    Min = 0,
                    Max = 100
                },
                new MessageRequired
                {
                    Required = "Warning quota is mandatory."
                },
                $"{TestIdPrefix}msmq-specificqueue-warningquota"),

            new SchemaInputAttrMsgsWithTestId("ErrorQuota",
                FieldType.Number,
                "Error Limit %",
                "The percentage of messages to go above on the queue to trigger an Error alert",
                new AttrShowRequiredMaxMinOnSelect("EvaluationType",
                    ((int)AutoFields.Enums.TriStateEvaluationType.MessagePercentageQuotaEvaluation).ToString(CultureInfo.InvariantCulture),
                    ((int)AutoFields.Enums.TriStateEvaluationType.MessageCountAndPercentageQuotaEvaluation).ToString(CultureInfo.InvariantCulture))
                {
                    // Identical to the queue-wide ErrorQuota apart from the test id.
                    Min = 0,
                    Max = 100
                },
                new MessageRequired
                {
                    Required = "Error quota is mandatory."
                },
                $"{TestIdPrefix}msmq-specificqueue-errorquota")
        ];
    }

    /// <summary>
    /// Gets the schema for the Journal thresholds within an MSMQ specific queue configuration.
    /// These are wrapped in the Journal namespace.
    /// </summary>
    /// <returns>A list of schemas defining the Journal threshold configuration.</returns>
    private static List<ISchema> GetMsmqSpecificQueueJournalThresholdsSchema()
    {
        // Per-queue journal fields, like GetMsmqJournalThresholdsSchema. Here, though, the select
        // is optional with an empty message, so a queue entry can omit its journal evaluation
        // type.
        return
        [
            new SchemaSelectAttrMsgs("Journal.EvaluationType",
                "Journal Evaluation Type",
                "The type of evaluation to use",
                "(key*1) as value for (key,value) in $AutoField.values.SimpleEvaluationTypePercent",
                new AttributeRequired
                {
                    Required = false
                },
                new MessageRequired()),

            new SchemaInputAttrMsgsWithTestId("Journal.WarningQuota",
                FieldType.Number,
                "Warning Limit %",
                "The percentage of messages to go above on the queue to trigger a Warning alert",
                new AttrShowRequiredMaxMinOnSelect("Journal.EvaluationType",
                    ((int)AutoFields.Enums.SimpleEvaluationType.MessagePercentageQuotaEvaluation).ToString(CultureInfo.InvariantCulture))
                {
                    // Ranges from 0 to 100 and is tied to the percentage journal type, as in the
                    // queue-wide journal group.
                    Min = 0,
                    Max = 100
                },
                new MessageRequired
                {
                    Required = "Journal Warning quota is mandatory."
                },
                $"{TestIdPrefix}msmq-specificqueue-journal-warningquota"),

            new SchemaInputAttrMsgsWithTestId("Journal.ErrorQuota",
                FieldType.Number,
                "Error Limit %",
                "The percentage of messages to go above on the queue to trigger an Error alert",
                new AttrShowRequiredMaxMinOnSelect("Journal.EvaluationType",
                    ((int)AutoFields.Enums.SimpleEvaluationType.MessagePercentageQuotaEvaluation).ToString(CultureInfo.InvariantCulture))
                {
                    // Mirrors Journal.WarningQuota, with its own test id.
                    Min = 0,
                    Max = 100
                },
                new MessageRequired
                {
                    Required = "Journal Error quota is mandatory."
                },
                $"{TestIdPrefix}msmq-specificqueue-journal-errorquota")
        ];
    }

    /// <summary>
    /// Gets the schema for MSMQ exclude filter settings.
    /// </summary>
    /// <returns>A list of schemas defining the MSMQ exclude filter configuration.</returns>
    private static List<ISchema> GetMsmqExcludeFilterSchema()
    {
        // The Enabled checkbox carries no required attribute, while Filter is required. The help
        // text says a leading '!' switches a pattern from excluding matches to including only
        // matches. This schema attaches no pattern check to the text, so an invalid regular
        // expression meets its rules.
        return
        [
            new SchemaCheckboxOverrideWithTestId("Enabled",
                "Enabled",
                "When checked, this filter is active and will be applied.",
                $"{TestIdPrefix}msmq-excludefilter-enabled"),

            new SchemaInputAttrMsgsWithTestId("Filter",
                FieldType.Text,
                "Filter Expression",
                "Regular expression filter for queue names. Prefix with '!' to include only matches; otherwise matches are excluded.",
                new AttributeRequired
                {
                    Required = true
                },
                new MessageRequired
                {
                    Required = "Filter Expression is mandatory."
                },
                $"{TestIdPrefix}msmq-excludefilter-filter")
        ];
    }

    /// <summary>
    /// Gets the schema for defining UI customizations.
    /// </summary>
    /// <returns>A list of ISchema objects representing the configuration schemas.</returns>
    private List<ISchema> SettingsMonitoringActiveMqConfigurationUI()
    {
        // The tab container's containers list is set to empty at construction, before the four
        // AddSchemaInContainer calls below.
        var monitoringContainer = new SchemaContainers(ContainerType.tab)
        {
            containers = []
        };

        // Each tab's schema list is built first. The tabs are then added below in the order Basic,
        // Thresholds, Authentication, Advanced, which differs from the order these lists are
        // built.
        var configurationTab = GetActiveMqConfigurationTab();
        var authenticationTab = GetActiveMqAuthenticationTab();
        // GetActiveMqThresholdsTab returns a tuple: a list of schemas plus two separate repeat
        // schemas. These are flattened into one list when the Thresholds tab is added.
        var (thresholdsSchemas, primaryRepeat, secondaryRepeat) = GetActiveMqThresholdsTab();
        // nameof yields the string "IntervalInSeconds", so renaming that ActiveMqBroker property
        // changes the key passed here too.
        var advancedTab = GetAdvancedTab(nameof(ActiveMqBroker.IntervalInSeconds), "activemq-broker");

        // Basic tab: the enable flag, name, description and connection string.
        monitoringContainer.AddSchemaInContainer("tabActiveMQConnection",
            """<span><i class="far fa-fw fa-gear" title="Basic settings"></i></span> Basic""",
            configurationTab);

        // The spread builds one list with the threshold schemas first, followed by primaryRepeat
        // and then secondaryRepeat.
        monitoringContainer.AddSchemaInContainer("tabActiveMQQueues",
            """<span><i class="far fa-fw fa-sliders-h" title="Thresholds"></i></span> Thresholds""",
            [.. thresholdsSchemas, primaryRepeat, secondaryRepeat]);

        // The tab label's AngularJS expression reads the broker at $index in
        // Settings.Monitoring.ActiveMQs and appends "(*)" when its UseAuthentication is truthy.
        // This path must match the repeat key below; otherwise the marker no longer reads the
        // current broker.
        monitoringContainer.AddSchemaInContainer("tabActiveMQAuthentication",
            """<span><i class="far fa-fw fa-user-secret" title="Authentication settings"></i></span> Authentication {{$AutoField.this.Settings.Monitoring.ActiveMQs[$index].UseAuthentication?'(*)':''}}""",
            authenticationTab);

        // The Advanced tab comes from GetAdvancedTab and carries the interval setting key.
        monitoringContainer.AddSchemaInContainer("tabActiveMQAdvanced",
            """<span><i class="far fa-fw fa-wrench" title="Advanced settings"></i></span> Advanced settings""",
            advancedTab);

        // The accordion wraps the whole tab container, so each repeated broker appears as one
        // collapsible entry.
        var brokerAccordion = new SchemaContainersWithTestId(ContainerType.Accordion, $"{TestIdPrefix}monitoring-accordion-activemq-broker");
        // The header shows a ban icon while the broker's Enabled is falsy, then its Name, then a
        // filter icon when its ExcludeFilters array has at least one entry. Like the
        // Authentication tab label, it reads Settings.Monitoring.ActiveMQs[$index].
        brokerAccordion.AddSchemaInContainer("accordion-activemq-broker",
            """<span ng-show="!$AutoField.this.Settings.Monitoring.ActiveMQs[$index].Enabled"><i class="far fa-fw fa-ban text-danger" title="Disabled"></i></span> Configuration: {{$AutoField.this.Settings.Monitoring.ActiveMQs[$index].Name}} <span ng-show="$AutoField.this.Settings.Monitoring.ActiveMQs[$index].ExcludeFilters.length > 0"><i class="far fa-fw fa-filter text-warning" title="Exclusion filter is applied"></i></span>""",
            monitoringContainer);

        // The result is a single repeat bound to Settings.Monitoring.ActiveMQs, whose one child is
        // the accordion, with ActiveMqModelTemplate passed as the template argument. The inner
        // fields use bare keys such as Enabled, while the header expressions use the full indexed
        // path.
        return
        [
            new SchemaRepeatWithTestId("Settings.Monitoring.ActiveMQs",
                "ActiveMQ Configurations",
                "List of connections to ActiveMQ brokers to include in monitoring.",
                [
                    brokerAccordion
                ],
                ActiveMqModelTemplate,
                $"{TestIdPrefix}activemq-repeat-brokers")
        ];
    }

    /// <summary>
    /// Gets the schema for the ActiveMQ Basic/Configuration tab.
    /// </summary>
    private static List<ISchema> GetActiveMqConfigurationTab()
    {
        // Keys come from nameof on ActiveMqBroker properties, so they follow property renames.
        // Name and ConnectionString are required but get an empty MessageRequired, so no custom
        // required text is set, unlike the MSMQ fields.
        return
        [
            new SchemaCheckboxOverrideWithTestId(nameof(ActiveMqBroker.Enabled),
                "Enable ActiveMQ Monitoring",
                "When checked, ActiveMQ broker monitoring is enabled.",
                $"{TestIdPrefix}activemq-broker-enabled"),

            new SchemaInputAttrMsgsWithTestId(nameof(ActiveMqBroker.Name),
                FieldType.Text,
                "Configuration Name",
                "A user-friendly name for this ActiveMQ connection. This is also the application name for monitored resources from this configuration.",
                new AttributeRequired(){Required = true},
                new MessageRequired(),
                $"{TestIdPrefix}activemq-broker-name"),

            new SchemaInputAttrMsgsWithTestId(nameof(ActiveMqBroker.Description),
                FieldType.textarea,
                "Description",
                "A user-friendly short description for this configuration.",
                new AttributeRequired(){Required = false},
                new MessageRequired(),
                $"{TestIdPrefix}activemq-broker-description"),

            new SchemaInputAttrMsgsWithTestId(nameof(ActiveMqBroker.ConnectionString),
                FieldType.Text,
                "Connection String",
                "The connection string used to connect to the ActiveMQ broker.",
                new AttributeRequired(){Required = true},
                new MessageRequired(),
                $"{TestIdPrefix}activemq-broker-connectionstring"),
        ];
    }

    /// <summary>
    /// Gets the schema for the ActiveMQ Authentication tab.
    /// </summary>
    private static List<ISchema> GetActiveMqAuthenticationTab()
    {
        // The checkbox key comes from nameof(ActiveMqBroker.UseAuthentication), but User and
        // Password refer to it by the literal "UseAuthentication". Renaming the property would
        // change the checkbox key without updating those two references. Both inputs pass false as
        // the attribute's second argument, and Password uses FieldType.Password.
        return
        [
            new SchemaCheckboxOverrideWithTestId(nameof(ActiveMqBroker.UseAuthentication),
                "Use Authentication",
                "When checked, the connection will be authenticated with the specified credentials.",
                $"{TestIdPrefix}activemq-broker-useauth"),

            new SchemaInputAttrMsgsWithTestId(nameof(ActiveMqBroker.User),
                FieldType.Text,
                "User Name",
                "The name of the user account with proper access rights.",
                new AttributeShowRequiredOnCheckbox("UseAuthentication", false),
                new MessageRequired(),
                $"{TestIdPrefix}activemq-broker-user"),

            new SchemaInputAttrMsgsWithTestId(nameof(ActiveMqBroker.Password),
                FieldType.Password,
                "Password",
                "The password for the user.",
                new AttributeShowRequiredOnCheckbox("UseAuthentication", false),
                new MessageRequired(),
                $"{TestIdPrefix}activemq-broker-password"),
        ];
    }
    #endregion
}
