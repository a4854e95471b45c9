/*
 * Builds the AutoField form schemas for Service Bus monitoring settings and for the AnypointMQ
 * broker list. Each builder composes field schemas into accordion or tab containers, and wraps
 * those in repeat schemas that render one block per list entry. Headers carry Angular-style
 * expressions that read the bound model under $AutoField.this.Settings.Monitoring. They use $index
 * for the current repeat entry and $parent.$index for the enclosing one, so each header path must
 * match the nesting of the repeats it ends up inside. The static builders take no state and build
 * fresh objects on every call.
 */
using Azure.Messaging.ServiceBus;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.AutoFields;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Containers;
using Gallerel.Libraries.Agent.AutoFields.Containers.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;
using Gallerel.Libraries.SecretManagement;
using System.Text.RegularExpressions;
using static Gallerel.Libraries.Agent.Constants.AgentConstants;

namespace Gallerel.Agent.MessageQueue.Services;

public partial class RemoteConfigJsonService : IRemoteConfigJsonService
{
    /// <summary>
    /// Returns the same response as /api/remoteconfig/servicebuses/specifictopics/subscription
    /// but without the "values"-tag in result. Not possible to combine with otherSchemas.
    /// </summary>
    private static List<ISchema> GetRepeatSpecificSubscriptionInTopicServiceBusSchema()
    {
        // Field set for one topic subscription entry. Count fields allow 0 to int.MaxValue and
        // quota fields allow 0 to 100. Each threshold field is tied to the EvaluationType select
        // through the two CountRequiredValue names passed as strings. The select options use
        // "(key*1)", which turns each key of the values map into a number before it becomes the
        // option value. Only the timespan pair is always required.
        return
        [
            new SchemaInputAttrMsgsWithTestId("SubscriptionName", FieldType.Text, "Subscription Name", "Provide the exact name of the Subscription in Topic. Update this configuration if the Subscription name changes.", new AttributeRequired() { Required = true }, new MessageRequired() { Required = "Subscription Name is mandatory." }, $"{TestIdPrefix}servicebuses-specifictopics-subscriptionname"),
            new SchemaInput("Description", FieldType.TextArea, "Description", "Provide a short description for this configuration"),
            new SchemaInput("DeleteMessageOnResubmit", FieldType.Checkbox, "Delete Message on Resubmit", "Enable deletion of the original message after a successful resubmit operation. This setting can be overridden for individual resubmit operations."),

            new SchemaSelectAttrMsgs("EvaluationType", "Count Evaluation Type", "The type of evaluation to use based on the Subscription Topic depth", "(key*1) as value for (key,value) in $AutoField.values.EvaluationType", new AttributeRequired(){ Required = true}, new MessageRequired(){ Required = "Please select an evaluation type"}),

            new SchemaInputAttrMsgsWithTestId("WarningLimit", FieldType.Number, "Warning Count", "The minimum number of messages required to trigger a Warning alert (>0)", new AttrShowRequiredMaxMinOnSelect("EvaluationType", CountRequiredValue.CountOrQuotaOrTimeSpan.ToString(), CountRequiredValue.QuotaOrTimeSpan.ToString()){ Min = 0, Max = int.MaxValue}, new MessageRequired() { Required = "Warning Count is mandatory." }, $"{TestIdPrefix}servicebuses-specifictopics-subscription-warninglimit"),
            new SchemaInputAttrMsgsWithTestId("ErrorLimit", FieldType.Number, "Error Count", "The minimum number of messages required to trigger an Error alert (>0)", new AttrShowRequiredMaxMinOnSelect("EvaluationType", CountRequiredValue.CountOrQuotaOrTimeSpan.ToString(), CountRequiredValue.QuotaOrTimeSpan.ToString()){ Min = 0, Max = int.MaxValue}, new MessageRequired() { Required = "Error Count is mandatory." }, $"{TestIdPrefix}servicebuses-specifictopics-subscription-errorlimit"),

            new SchemaInputAttrMsgsWithTestId("WarningQuota", FieldType.Number, "Warning Count Limit %", "Set the threshold quota value in percentage (0-100)", new AttrShowRequiredMaxMinOnSelect("EvaluationType", CountRequiredValue.QuotaRequired.ToString(), CountRequiredValue.QuotaOrTimeSpan.ToString()){ Min = 0, Max = 100}, new MessageRequired() { Required = "Warning quota is mandatory." }, $"{TestIdPrefix}servicebuses-specifictopics-subscription-warningquota"),
            new SchemaInputAttrMsgsWithTestId("ErrorQuota", FieldType.Number, "Error Count Limit %", "Set the threshold quota value in percentage (0-100)", new AttrShowRequiredMaxMinOnSelect("EvaluationType", CountRequiredValue.QuotaRequired.ToString(), CountRequiredValue.QuotaOrTimeSpan.ToString()){ Min = 0, Max = 100}, new MessageRequired() { Required = "Error quota is mandatory." }, $"{TestIdPrefix}servicebuses-specifictopics-subscription-errorquota"),

            new SchemaInputAttrMsgsWithTestId("WarningTimeSpan", FieldType.Text, "Warning TimeSpan", "The age of the first message in the subscription topic that will trigger a Warning alert", new AttributeRequired() { Required = true }, new MessageRequired() { Required = "Warning TimeSpan is mandatory." }, $"{TestIdPrefix}servicebuses-specifictopics-subscription-warningtimespan"),
            new SchemaInputAttrMsgsWithTestId("ErrorTimeSpan", FieldType.Text, "Error TimeSpan", "The age of the first message in the subscription topic that will trigger an Error alert", new AttributeRequired() { Required = true }, new MessageRequired() { Required = "Error TimeSpan is mandatory." }, $"{TestIdPrefix}servicebuses-specifictopics-subscription-errortimespan"),

            new SchemaInputAttrMsgsWithTestId("IgnoreDateTimeUtc", FieldType.Text, DeadLetterIgnoreLabel, DeadLetterIgnoreDescription, new AttributeRequired() { Required = false }, new MessageRequired(), $"{TestIdPrefix}servicebuses-specifictopics-subscription-ignoredatetimeutc")
            {
                // Required is false here, unlike the timespan fields above. Any format rule on the
                // entered date comes only from this pattern and the message shown beside it.
                ValidationPattern = IgnoreDateValidationPattern,
                ValidationMessage = "Enter date/time as yyyy-MM-ddTHH:mm:ss.fffK (e.g. 2026-01-30T11:05:46.129+00:00)."
            },

            new SchemaSelectAttrMsgs("AutoForwardLevel", "Auto-forwarding evaluation", "How an auto-forwarding topic subscription is evaluated when active messages remain. Messages should drain to the forwarding target, so any that linger may indicate the target is unavailable. A quota, dead-letter, or configuration Error still takes precedence.", "(key*1) as value for (key,value) in $AutoField.values.AutoForwardEvaluationType", new AttributeRequired() { Required = true }, new MessageRequired() { Required = "Please select an auto-forwarding evaluation option" }),

            // Delivery-count poison-message detection
            new SchemaSelect("DeliveryCountEvaluationType", "Delivery Count Evaluation", "Monitor message delivery count to detect potential poison messages or processing failures.", "(key*1) as value for (key,value) in $AutoField.values.DeliveryCountEvaluationType"),
            new SchemaInputAttrMsgsWithTestId("WarningDeliveryCount", FieldType.Number, "Warning Delivery Count", "Alert when the oldest message's delivery count reaches this value.", new AttrShowRequiredMaxMinOnSelect("DeliveryCountEvaluationType", "1") { Min = 0, Max = int.MaxValue }, new MessageRequired(), $"{TestIdPrefix}servicebuses-specifictopics-subscription-delcount-warning"),
            new SchemaInputAttrMsgsWithTestId("ErrorDeliveryCount", FieldType.Number, "Error Delivery Count", "Alert when the oldest message's delivery count reaches this value.", new AttrShowRequiredMaxMinOnSelect("DeliveryCountEvaluationType", "1") { Min = 0, Max = int.MaxValue }, new MessageRequired(), $"{TestIdPrefix}servicebuses-specifictopics-subscription-delcount-error")
        ];
    }



    /// <summary>
    /// Returns the same response as /api/remoteconfig/servicebuses/resourcegroups
    /// but without the "values"-tag in result. Not possible to combine with otherSchemas.
    /// </summary>
    public static List<ISchema> GetResourceGroupsTab()
    {
        // One accordion per resource group entry. Its content is added below, and the accordion is
        // then placed in the ResourceGroups repeat.
        SchemaContainersWithTestId notMonitoredAccordion = new(ContainerType.Accordion, $"{TestIdPrefix}monitoring-accordion-servicebuses-resourcegroupaccordion");

        // The header reads ServiceBuses[$parent.$index].ResourceGroups[$index], so it only
        // resolves while this repeat sits inside a ServiceBuses repeat. The ban icon shows when
        // the entry's Enabled value is falsy.
        notMonitoredAccordion.AddSchemaInContainer("accordion-servicebuses-resourcegroupaccordion", "<span ng-show=\"!$AutoField.this.Settings.Monitoring.ServiceBuses[$parent.$index].ResourceGroups[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> <span><i class=\"far fa-fw fa-list\" title=\"Resource Group Accordion\"></i></span> {{$AutoField.this.Settings.Monitoring.ServiceBuses[$parent.$index].ResourceGroups[$index].Name}}",

        [
            new SchemaCheckboxOverrideWithTestId("Enabled", "Enabled", "When checked, Monitor Azure resources for this Resource Group", $"{TestIdPrefix}servicebuses-resourcegroups-enabled"),
            new SchemaInputAttrMsgsWithTestId("Name", FieldType.Text, "Name", "Provide the name of the resource group. TIP: Use the Details Action within the Subscription Resource in a Monitor View to manage the list of Resource Groups included in monitoring.", new AttributeRequired() { Required = true }, new MessageRequired(), $"{TestIdPrefix}servicebuses-resourcegroups-name"),
            new SchemaInputAttrMsgsWithTestId("Description", FieldType.TextArea, "Description", "Provide a user-friendly description", new AttributeRequired(), new MessageRequired(), $"{TestIdPrefix}servicebuses-resourcegroups-description")
        ]);

        // The repeat holds the single accordion as its per-entry layout, with a new
        // ResourceGroupSettings as the model object for its entries.
        List<ISchema> newSchemaList =
        [
            new SchemaRepeatWithTestId("ResourceGroups", "Resource group configurations", "Name of the Azure resource group to monitor", [notMonitoredAccordion], new ResourceGroupSettings(), $"{TestIdPrefix}servicebuses-resourcegroups")
        ];

        // The caller receives a one-element list whose only item is the ResourceGroups repeat.
        return newSchemaList;
    }

    /// <summary>
    /// Authentication fields for a Service Bus connection. Tenant, subscription, client id and
    /// client secret are all marked required, and the secret uses a password input. The SASKeys
    /// repeat reuses SasKeySchema for each entry, with SASKeyInfo as its entry model.
    /// </summary>
    public static List<ISchema> GetAuthenticationTab()
    {
        // UseSASKeys does not replace the four credential fields, which stay required alongside
        // the SAS key list.
        return
        [
            new SchemaInputAttrMsgsWithTestId("TenantId", FieldType.Text, "Tenant Id", "Provide the Tenant ID (GUID)", new AttributeRequired() { Required = true }, new MessageRequired(), $"{TestIdPrefix}servicebuses-tenantid"),
            new SchemaInputAttrMsgsWithTestId("SubscriptionId", FieldType.Text, "Subscription Id", "Provide the Subscription ID (GUID)", new AttributeRequired() { Required = true }, new MessageRequired(), $"{TestIdPrefix}servicebuses-subscriptionid"),
            new SchemaInputAttrMsgsWithTestId("ClientId", FieldType.Text, "Client Id", "Provide the Client ID (GUID)", new AttributeRequired() { Required = true }, new MessageRequired(), $"{TestIdPrefix}servicebuses-clientid"),
            new SchemaInputAttrMsgsWithTestId("ClientSecret", FieldType.Password, "Client Secret", "Provide the Client Secret (ends with =)", new AttributeRequired() { Required = true }, new MessageRequired(), $"{TestIdPrefix}servicebuses-clientsecret"),
            new SchemaCheckboxOverrideWithTestId("UseSASKeys", "Use SAS Key", "When this option is checked, the SAS Key will be used to connect to the Azure Service Bus. Please note that you still need to use the Client ID to list Subscriptions, Resource Groups, and Namespaces.", $"{TestIdPrefix}servicebuses-usesaskeys"),

            new SchemaRepeatWithTestId("SASKeys", "SAS Keys", "Unique list of SAS Key configurations; one entry per Namespace", [SasKeySchema()], new SASKeyInfo(), $"{TestIdPrefix}servicebuses-saskeys")
        ];
    }

    /// <summary>
    /// Builds the accordion for one SAS key entry. The return type is the base SchemaContainers,
    /// while the object built is the test-id variant.
    /// </summary>
    public static SchemaContainers SasKeySchema()
    {
        // The test id here is fixed, not per entry, so every SAS key accordion gets the same id.
        SchemaContainersWithTestId sasKeyAccordion = new(ContainerType.Accordion, $"{TestIdPrefix}monitoring-accordion-servicebuses-saskeys");

        // The header shows the entry's NamespaceName through $parent.$index and $index, which ties
        // this layout to a SASKeys repeat inside a ServiceBuses repeat. NamespaceName is required,
        // while ConnectionString gets a default AttributeRequired with no Required value set.
        sasKeyAccordion.AddSchemaInContainer("accordion-servicebuses-saskeys", "<span><i class=\"far fa-fw fa-list\" title=\"SAS Keys\"></i></span> {{$AutoField.this.Settings.Monitoring.ServiceBuses[$parent.$index].SASKeys[$index].NamespaceName}}",

        [
            new SchemaInputAttrMsgsWithTestId("NamespaceName", FieldType.Text, "Namespace Name", "The name of the Service Bus Namespace", new AttributeRequired() { Required = true }, new MessageRequired(), $"{TestIdPrefix}servicebuses-saskeys-namespacename"),
            new SchemaInputAttrMsgsWithTestId("ConnectionString", FieldType.Password, "SAS Key (connection string from namespace level)", "Enter the connection string with all claims set (Manage, Send, Listen) to connect with a single namespace. If you are using multiple namespaces, you will need to create multiple configuration entries.", new AttributeRequired(), new MessageRequired(), $"{TestIdPrefix}servicebuses-saskeys-connectionstring")
        ]);

        // Returned as the single child of the SASKeys repeat built in GetAuthenticationTab.
        return sasKeyAccordion;
    }

    /// <summary>
    /// Builds the AnypointMQ broker list in three layers: tabs for one broker, then an accordion
    /// around those tabs, then a repeat over the brokers. Unlike the builders above it is an
    /// instance method and reads AnypointMqModelTemplate as the model for new entries.
    /// </summary>
    private List<ISchema> SettingsMonitoringAnypointMqConfigurationUI()
    {
        // The tab container is given an empty containers list before the four tabs below are added
        // to it.
        SchemaContainers schemaContainer = new(ContainerType.tab)
        {
            containers = new List<ISchemaContainer>()
        };

        // Each tab's schema list is built first, so the AddSchemaInContainer calls below only
        // arrange them.
        List<ISchema> tabAnypointMQConnection = GetAnypointMqConfigurationTab();
        List<ISchema> tabAnypointMQAuthentication = GetAnypointMqAuthenticationTab();
        // The thresholds builder returns a tuple: the queue field schemas plus two separate repeat
        // schemas, one for information messages and one for warnings.
        var (queueSchema, queueRepeatSchemaInformationMessages, queueRepeatSchemaWarnings) = GetAnypointMqThresholdsTab();
        // The property name and key passed here are specific to AnypointMQ, so GetAdvancedTab
        // builds its advanced tab around them.
        List<ISchema> tabAnypointMQAdvanced = GetAdvancedTab("IntervalInSeconds", "anypointmq-broker");

        // Tabs are added in display order: Basic, Thresholds, Authentication, Advanced.
        schemaContainer.AddSchemaInContainer("tabAnypointMQConnection", "<span><i class=\"far fa-fw fa-gear\" title=\"Basic settings\"></i></span> Basic", tabAnypointMQConnection);
        // The spread flattens queueSchema into the tab and appends the two repeats after it. With
        // three queue fields the tab gets five schemas: the three fields, then information
        // messages, then warnings.
        schemaContainer.AddSchemaInContainer("tabAnypointMQQueues", "<span><i class=\"far fa-fw fa-sliders-h\" title=\"Thresholds\"></i></span> Thresholds", [.. queueSchema, queueRepeatSchemaInformationMessages, queueRepeatSchemaWarnings]);
        // The header adds "(*)" when the broker's UseConnectedAppsAuth value is truthy. It uses
        // only $index because AnypointMQs is the outermost repeat here.
        schemaContainer.AddSchemaInContainer("tabAnypointMQAuthentication", "<span><i class=\"far fa-fw fa-user-secret\" title=\"Authentication settings\"></i></span> Authentication {{$AutoField.this.Settings.Monitoring.AnypointMQs[$index].UseConnectedAppsAuth?'(*)':''}}", tabAnypointMQAuthentication);
        // Adds the advanced tab last, after Authentication.
        schemaContainer.AddSchemaInContainer("tabAnypointMQAdvanced", "<span><i class=\"far fa-fw fa-wrench\" title=\"Advanced settings\"></i></span> Advanced settings", tabAnypointMQAdvanced);

        // One accordion per broker entry, which wraps the whole tab container.
        SchemaContainersWithTestId tabAnypointMQBrokerAccordion = new(ContainerType.Accordion, $"{TestIdPrefix}monitoring-accordion-anypointmq-broker");
        // The header shows a ban icon when Enabled is falsy and a filter icon when ExcludeFilters
        // has at least one item. Both read AnypointMQs[$index], matching the repeat built next.
        tabAnypointMQBrokerAccordion.AddSchemaInContainer("accordion-anypointmq-broker", "<span ng-show=\"!$AutoField.this.Settings.Monitoring.AnypointMQs[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Configuration: {{$AutoField.this.Settings.Monitoring.AnypointMQs[$index].Name}} <span ng-show=\"$AutoField.this.Settings.Monitoring.AnypointMQs[$index].ExcludeFilters.length > 0\"><i class=\"far fa-fw fa-filter text-warning\" title=\"Exclusion filter is applied\"></i></span>", schemaContainer);

        // Unlike the Service Bus repeats, this repeat is keyed by the full path
        // Settings.Monitoring.AnypointMQs rather than a name relative to a parent entry.
        SchemaRepeatWithTestId message1 = new("Settings.Monitoring.AnypointMQs", "AnypointMQ Configurations", "List of connections to AnypointMQ brokers to include in monitoring.", [tabAnypointMQBrokerAccordion], AnypointMqModelTemplate, $"{TestIdPrefix}anypointmq-repeat-brokers");

        // The repeat is the only top-level schema, so every AnypointMQ field is reached through
        // it.
        List<ISchema> newSchemaList =
        [
            message1,
        ];

        // Returns the one-element list holding the broker repeat.
        return newSchemaList;
    }
}
