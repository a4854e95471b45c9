/*
 * Builds the JSON schema that drives the agent's configuration form. The form has tabs for
 * ActiveMQ, MSMQ, Azure Service Bus, AnypointMQ, global settings and AI diagnostics. GetSchema is
 * the entry point: it creates one root tab container, fills each tab from a builder method that
 * returns a list of schema nodes, and serializes the result with Newtonsoft.Json. Field keys are
 * dotted paths into the configuration model. Labels and help texts embed AngularJS-style
 * expressions ({{ }}, ng-show, $index, $parent) that the browser evaluates, not this code.
 * AgentSettingsModel is read only while building the MSMQ advanced tab, so it must be assigned
 * before GetSchema for its interval to appear as that field's minimum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Options;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.AutoFields;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;
using Newtonsoft.Json;

namespace Gallerel.Agent.MessageQueue.Services
{
    public partial class RemoteConfigJsonService : IRemoteConfigJsonService
    {
        /// <summary>
        /// Fallback lower bound for a per-source polling interval, used when AgentSettingsModel or
        /// its Monitoring.IntervalInSeconds is null. It matches the Min of 60 on the global
        /// interval field in GetGeneralFileds, so a source can never be offered a minimum below
        /// what the global setting allows.
        /// </summary>
        private const int MinimumSourceIntervalValue = 60;

        private const string DeadLetterIgnoreLabel = "Acknowledge dead-letters before";

        /// <summary>
        /// The description is joined from literal strings with +, so the whole text stays a
        /// compile-time constant and can be declared const.
        /// </summary>
        private const string DeadLetterIgnoreDescription =
"Dead-letter messages before this timestamp report Warning instead of Error. " +
"New messages after this timestamp will still trigger Error. Leave blank to treat all dead-letter messages as Errors. " +
"Format: 2026-01-30T11:05:46.129+00:00.";

        /// <summary>
        /// Access to public settings for thresholds and descriptions, primarily for dynamic defaults and help text in the UI.
        /// </summary>
        public AgentSettingsModel AgentSettingsModel { get; internal set; }

        /// <summary>
        /// Produces the complete form definition as one JSON string. Each call builds a fresh
        /// object graph, so nothing is cached or shared between calls apart from
        /// AgentSettingsModel, which is read during the build.
        /// </summary>
        public string GetSchema()
        {
            // The values object starts empty. Select options such as EncryptionAlgorithmList or
            // LogLevels are read on the client from $AutoField.values, so this method does not
            // fill them.
            var autoFieldsAndSchema = new AutoFieldsContainer
            {
                values = new StaticValues(),
                schema = new List<ISchema>()
            };

            // The test id is the shared TestIdPrefix plus a fixed suffix. Nested containers follow
            // the same pattern so every container gets a distinct id.
            var containerRoot = new SchemaContainersWithTestId(ContainerType.tab, $"{TestIdPrefix}tabs-root");

            // The {{...length}} part of the tab title shows how many entries are configured for
            // that broker type. For example, two entries under Settings.Monitoring.ActiveMQs
            // render as "ActiveMQ (2)".
            containerRoot.AddSchemaInContainer("tabActiveMqs", "<i class=\"far fa-network-wired\"></i> ActiveMQ ({{$AutoField.this.Settings.Monitoring.ActiveMQs.length}})", SettingsMonitoringActiveMqConfigurationUI());
            containerRoot.AddSchemaInContainer("tabMsmqs", "<i class=\"far fa-network-wired\"></i> MSMQ ({{$AutoField.this.Settings.Monitoring.Msmqs.length}})", SettingsMonitoringMsmqConfigurationUI());
            containerRoot.AddSchemaInContainer("tabServiceBus", "<i class=\"far fa-network-wired\"></i> Azure Service Bus ({{$AutoField.this.Settings.Monitoring.ServiceBuses.length}})", SettingsMonitoringServiceBusConfigurationUI());
            containerRoot.AddSchemaInContainer("tabAnypointMqs",
                "<i class=\"far fa-network-wired\"></i> AnypointMQ ({{$AutoField.this.Settings.Monitoring.AnypointMQs.length}})",
                SettingsMonitoringAnypointMqConfigurationUI());

            // The Settings tab has no count because it edits single values, not a repeated list.
            // The AI diagnostics tab takes both its label and its content from
            // AiDiagnosticsSchemaBuilder.
            containerRoot.AddSchemaInContainer("tabSettings", "<i class=\"far fa-gear\"></i> Settings", GetGlobalSettings());
            containerRoot.AddSchemaInContainer("tabAIDiagnostics", AiDiagnosticsSchemaBuilder.GetTabLabel(), AiDiagnosticsSchemaBuilder.GetSchema());

            // Only the root container goes into the schema list; every other tab, accordion and
            // field is nested beneath it.
            autoFieldsAndSchema.schema.Add(containerRoot);

            //Serialize the object into JSON.
            var autoFields = JsonConvert.SerializeObject(autoFieldsAndSchema);

            return autoFields;
        }

        /// <summary>
        /// Wraps the Basic and Secret Management sub-tabs in their own tab container. It returns a
        /// one-element list because AddSchemaInContainer in GetSchema takes a list of schema nodes
        /// as a tab's content.
        /// </summary>
        private List<ISchema> GetGlobalSettings()
        {
            var container = new SchemaContainersWithTestId(ContainerType.tab, $"{TestIdPrefix}tabs-settings");
            container.AddSchemaInContainer("tabBasic", "<i class=\"far fa-cog\"></i> Basic", GetGeneralFileds());
            container.AddSchemaInContainer("tabSecretManagement", "<i class=\"far fa-shield-alt\"></i> Secret Management", GetSectetManagementFields());

            return new List<ISchema>(1) { container };
        }

        /// <summary>
        /// Two required selects choose the default encryption algorithm and certificate store,
        /// followed by a tab container whose only tab holds the Windows Certificate Store fields.
        /// </summary>
        public List<ISchema> GetSectetManagementFields()
        {
            // The option expression uses ng-options "select as label for (key,value) in object"
            // syntax. The dictionary key is stored in the model and the dictionary value is shown
            // as the option text.
            var selectId = new SchemaSelectAttrMsgs("SecretManagement.DefaultAlgorithmId", "Default Algorithm Id", "Select the default encryption algorithm",
                "key as value for (key,value) in $AutoField.values.EncryptionAlgorithmList", new AttributeRequired { Required = true },
                new MessageRequired { Required = "Please select a default encryption algorithm" });

            var selectStore = new SchemaSelectAttrMsgs("SecretManagement.DefaultCertificateStoreId", "Default Certificate Store", "Select the default certificate store",
                "key as value for (key,value) in $AutoField.values.CertificateStoreList", new AttributeRequired { Required = true },
                new MessageRequired { Required = "Please select a default certificate store" });


            // The variable name mentions accordions, but ContainerType.tab makes the certificate
            // stores render as tabs.
            var certificateStoreAccordions = new SchemaContainersWithTestId(ContainerType.tab, $"{TestIdPrefix}tabs-secretmanagement");
            certificateStoreAccordions.AddSchemaInContainer("tabWindowsCertificateStore", "<i class=\"fab fa-fw fa-windows\"></i> Windows Certificate Store", GetWindowsCertificateStoreFields());

            return new List<ISchema>(3)
            {
                selectId,
                selectStore,
                certificateStoreAccordions
            };
        }

        private List<ISchema> GetWindowsCertificateStoreFields()
        {
            // The other four fields are tied to this checkbox's path through
            // AttributeShowRequiredOnCheckbox. The subject field passes true and the key size,
            // validity and threshold fields pass false, so they respond to opposite states of the
            // checkbox.
            var checkboxAutoGenerateCertificate = new SchemaCheckboxOverrideWithTestId("SecretManagement.AutoGenerateCertificate", "Automatically Manage Certificate",
                "When checked, a new certificate will be generated and managed automatically", $"{TestIdPrefix}checkbox-windowscertificatestore-autogeneratecertificate");
            var inputSubject = new SchemaInputAttrMsgsWithTestId("SecretManagement.CertificateProvider.WindowsCertificateStore.Subject", FieldType.text, "Subject Name (CN)",
                "Should start with CN=", new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", true),
                new MessageRequired { Required = "Certificate subject is required" }, $"{TestIdPrefix}input-windowscertificatestore-subject");
            // (key*1) turns the option key, which is a string because JavaScript object keys are
            // strings, into a number before it is stored. KeySize is therefore saved as a number,
            // not as text.
            var selectKeySize = new SchemaSelectAttrMsgs("SecretManagement.CertificateProvider.WindowsCertificateStore.KeySize", "Key Size", "Select the certificate key size",
                "(key*1) as value for (key,value) in $AutoField.values.CertificateKeySizeList", new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", false),
                new MessageRequired { Required = "Please select the certificate key size" });
            // A MessageRequired built with no text leaves the required message at whatever default
            // it carries, unlike the selects above, which set their own wording.
            var inputValidityDays = new SchemaInputAttrMsgsWithTestId("SecretManagement.CertificateProvider.WindowsCertificateStore.CertificateValidityDays", FieldType.number, "Certificate Validity Days",
                "Certificate Validity Days", new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", false),
                new MessageRequired(), $"{TestIdPrefix}input-windowscertificatestore-certificatevaliditydays");
            var inputExpirationThresholdDays = new SchemaInputAttrMsgsWithTestId("SecretManagement.CertificateProvider.WindowsCertificateStore.ExpirationThresholdDays", FieldType.number, "Expiration Threshold Days",
                "Expiration Threshold Days", new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", false),
                new MessageRequired(), $"{TestIdPrefix}input-windowscertificatestore-expirationthresholddays");

            return new List<ISchema>(5)
            {
                checkboxAutoGenerateCertificate,
                inputSubject,
                selectKeySize,
                inputValidityDays,
                inputExpirationThresholdDays
            };
        }

        /// <summary>
        /// This method is static because none of its fields depend on instance state. Fixed
        /// constants are enough here, unlike the MSMQ interval field, which reads
        /// AgentSettingsModel.
        /// </summary>
        private static List<ISchema> GetGeneralFileds()
        {
            List<ISchema> generalList;

            var inputEnvironment = new SchemaInputAttrMsgsWithTestId("Environment", FieldType.text, "Environment", "Environment",
                new AttributeRequired { Required = true }, new MessageRequired(), $"{TestIdPrefix}settings-environment");
            // Min = 60 is the global floor on the polling interval, and Max is int.MaxValue, so
            // any positive Int32 value of at least 60 passes client validation.
            var inputGlobalInterval = new SchemaInputAttrMsgs("Settings.Monitoring.IntervalInSeconds", FieldType.number, "Global polling interval", "Set the polling interval in seconds",
                new AttributeRequiredMaxMin { Required = true, Max = 2147483647, Min = 60 }, new MessageRequired { Required = "Polling interval is mandatory" });
            // The description is a raw string literal, so its single quotes and example host list
            // need no escaping.
            var inputAllowedHosts = new SchemaInputAttrMsgsWithTestId(
                "AllowedHosts",
                FieldType.text,
                "Allowed Hosts",
                """Specifies which host headers are accepted by the application. Use '*' to allow all hosts, or provide a semicolon-separated list of allowed hostnames (e.g., 'example.com;*.example.com'). This is a security feature to prevent host header attacks.""",
                new AttributeRequired { Required = true },
                new MessageRequired(),
                $"{TestIdPrefix}settings-allowedhosts"
            );
            // The key path writes the chosen level into the Serilog minimum-level override entry
            // named Gallerel, not into a setting of the agent's own.
            var selectLogLevel = new SchemaSelectAttrMsgs(
                "Serilog.LogLevel.MinimumLevel.Override.Gallerel",
                "Log Level",
                "Select the logging level for the agent",
                "key as value for (key,value) in $AutoField.values.LogLevels",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Please select a logging level" }
            );

            var checkboxUseLazyLoading = new SchemaCheckboxOverrideWithTestId(
                "UseLazyLoading",
                "Enable Lazy Loading",
                "When checked, enables lazy loading and pagination for better performance with large configurations. Recommended for agents with many brokers or queues.",
                $"{TestIdPrefix}settings-uselazyloading"
            );

            generalList = new List<ISchema>(5)
            {
                inputEnvironment,
                inputGlobalInterval,
                inputAllowedHosts,
                selectLogLevel,
                checkboxUseLazyLoading
            };

            return generalList;
        }

        /// <summary>
        /// The MSMQ tab holds a single node: the repeat that lists every MSMQ configuration.
        /// </summary>
        private List<ISchema> SettingsMonitoringMsmqConfigurationUI()
        {
            return new List<ISchema>(1) { GetMsmqConnections() };
        }

        /// <summary>
        /// Builds the per-entry template, an accordion containing Basic, Advanced and Thresholds
        /// tabs. The repeat copies this template for each element of Settings.Monitoring.Msmqs, and
        /// new elements start from MsmqModelTemplate.
        /// </summary>
        private SchemaRepeatWithTestId GetMsmqConnections()
        {
            var msmqConfigTabsContainer = new SchemaContainersWithTestId(ContainerType.tab, $"{TestIdPrefix}msmqconfigtabs-inner");
            msmqConfigTabsContainer.AddSchemaInContainer("tabMsmqBasic", "<span><i class=\"far fa-fw fa-gear\" title=\"Basic settings\"></i></span> Basic", GetMsmqBasicTab());
            msmqConfigTabsContainer.AddSchemaInContainer("tabMsmqAdvanced", "<span><i class=\"far fa-fw fa-wrench\" title=\"Advanced settings\"></i></span> Advanced settings", GetMsmqAdvancedTab());
            msmqConfigTabsContainer.AddSchemaInContainer("tabMsmqThresholds", "<span><i class=\"far fa-fw fa-sliders-h\" title=\"Thresholds\"></i></span> Thresholds", GetMsmqThresholdsTab());

            var msmqConfigAccordion = new SchemaContainersWithTestId(ContainerType.accordion, $"{TestIdPrefix}monitoring-accordion-msmq-computer");
            // The header shows a red ban icon when the entry's Enabled is false. The filter icon
            // appears only when ExcludeFilters is non-empty and none of its items has Enabled
            // false. For example, two filters that are both enabled show the icon, while one
            // enabled and one disabled hide it, and so does an empty list.
            msmqConfigAccordion.AddSchemaInContainer("accordion-msmq-computer",
                "<span ng-show=\"!$AutoField.this.Settings.Monitoring.Msmqs[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Configuration: {{$AutoField.this.Settings.Monitoring.Msmqs[$index].Name}} <span ng-show=\"$AutoField.this.Settings.Monitoring.Msmqs[$index].ExcludeFilters.length > 0 && ($AutoField.this.Settings.Monitoring.Msmqs[$index].ExcludeFilters | filter:{Enabled:false}).length === 0\"><i class=\"far fa-fw fa-filter text-warning\" title=\"Exclusion filter is applied\"></i></span>",
                msmqConfigTabsContainer);

            // The string is the array path the repeat binds to. Inside the repeat, field keys such
            // as Name and Enabled are relative to the current array element.
            return new SchemaRepeatWithTestId("Settings.Monitoring.Msmqs", "MSMQ Configurations", "Microsoft Message Queuing Settings",
                new List<ISchema>(1) { msmqConfigAccordion }, MsmqModelTemplate, $"{TestIdPrefix}msmq-repeat-computers");
        }

        /// <summary>
        /// These keys are relative to one MSMQ entry. ConnectionString holds the host name or IP,
        /// and Name doubles as the application name for the resources it monitors.
        /// </summary>
        private static List<ISchema> GetMsmqBasicTab()
        {
            return new List<ISchema>(4)
            {
                new SchemaCheckboxOverrideWithTestId("Enabled", "Enable MSMQ Monitoring", "Enable monitoring for the MSMQ queue manager.", $"{TestIdPrefix}msmq-computer-enabled"),
                new SchemaInputAttrMsgsWithTestId("Name", FieldType.text, "Configuration Name", "Provide a user-friendly name for this configuration. This is also the application name for monitored resources.",
                    new AttributeRequired { Required = true }, new MessageRequired { Required = "Configuration Name is mandatory." }, $"{TestIdPrefix}msmq-computer-name"),
                new SchemaInput("Description", FieldType.textarea, "Description", "Provide a short description for this configuration."),
                new SchemaInputAttrMsgsWithTestId("ConnectionString", FieldType.text, "Host Name or IP", "Provide the host name or IP address of the MSMQ server.",
                    new AttributeRequired { Required = true }, new MessageRequired { Required = "Host Name or IP is mandatory." }, $"{TestIdPrefix}msmq-computer-connectionstring")
            };
        }

        /// <summary>
        /// This method is an instance method because the interval field's minimum is read from
        /// AgentSettingsModel at build time.
        /// </summary>
        private List<ISchema> GetMsmqAdvancedTab()
        {
            return new List<ISchema>(4)
            {
                new SchemaInput("ListPrivateQueues", FieldType.checkbox, "Retrieve Private Queues", "Retrieve all private queues from the server."),
                new SchemaInput("ListPublicQueues", FieldType.checkbox, "Retrieve Public Queues", "Retrieve all public queues from the server. Note: This requires the agent to be installed on a domain-joined Windows environment."),
                new SchemaInput("ListSystemQueues", FieldType.checkbox, "Retrieve System Queues", "Retrieve system queues from the server (for example Dead-letter, Transactional Dead-letter, and Journal)."),
                new SchemaInputAttrMsgsWithTestId("IntervalInSeconds", FieldType.number, "Polling Interval (seconds)", "Leave empty to use global interval. Polling interval for this source (in seconds). Optional; when set overrides the global polling interval. It should typically be a multiple of (and not lower than) the global setting - {{$AutoField.this.Settings.Monitoring.IntervalInSeconds}} seconds.",
                    new AttributeRequiredMaxMin { Required = false, Min = AgentSettingsModel?.Monitoring?.IntervalInSeconds ?? MinimumSourceIntervalValue, Max = 2147483647 },
                    new MessageRequired(), $"{TestIdPrefix}msmq-computer-interval")
            };
        }

        /// <summary>
        /// Assembles the Thresholds tab: nested message queue and journal threshold tabs, two
        /// required timespans, and two repeats for per-queue overrides and name filters.
        /// </summary>
        private static List<ISchema> GetMsmqThresholdsTab()
        {
            var thresholdAccordions = new SchemaContainersWithTestId(ContainerType.tab, $"{TestIdPrefix}msmqthresholdtabs-inner");
            thresholdAccordions.AddSchemaInContainer("tabMsmqMessageQueueThresholds", "<span><i class=\"far fa-fw fa-layer-group\" title=\"Message queue thresholds\"></i></span> Message Queue Thresholds", GetMsmqMessageQueueThresholdsSchema());
            thresholdAccordions.AddSchemaInContainer("tabMsmqJournalThresholds", "<span><i class=\"far fa-fw fa-book\" title=\"Journal thresholds\"></i></span> Journal Thresholds", GetMsmqJournalThresholdsSchema());

            var specificQueueAccordion = new SchemaContainersWithTestId(ContainerType.accordion, $"{TestIdPrefix}monitoring-accordion-msmq-specificqueue");
            // Inside this nested repeat, $parent.$index is the position of the enclosing MSMQ
            // entry and $index is the position of the specific queue. The header therefore reads
            // the name from the correct queue of the correct server.
            specificQueueAccordion.AddSchemaInContainer("accordion-msmq-specificqueue",
                "Queue: {{$AutoField.this.Settings.Monitoring.Msmqs[$parent.$index].SpecificQueues[$index].Name}}", GetMsmqSpecificQueuesSchema());

            var excludeFilterAccordion = new SchemaContainersWithTestId(ContainerType.accordion, $"{TestIdPrefix}monitoring-accordion-msmq-excludefilter");
            excludeFilterAccordion.AddSchemaInContainer("accordion-msmq-excludefilter",
                "<span ng-show=\"!$AutoField.this.Settings.Monitoring.Msmqs[$parent.$index].ExcludeFilters[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Filter: {{$AutoField.this.Settings.Monitoring.Msmqs[$parent.$index].ExcludeFilters[$index].Filter}}",
                GetMsmqExcludeFilterSchema());

            // The order of this list is the order the controls render in the tab.
            return new List<ISchema>(5)
            {
                thresholdAccordions,
                new SchemaInputAttrMsgsWithTestId("WarningTimeSpan", FieldType.text, "Warning TimeSpan", "The longest allowed timespan for the first message on the queue (days.hours:minutes:seconds e.g 7.12:30:59)",
                    new AttributeRequired { Required = true }, new MessageRequired { Required = "Warning TimeSpan is mandatory." }, $"{TestIdPrefix}msmq-warningtimespan"),
                new SchemaInputAttrMsgsWithTestId("ErrorTimeSpan", FieldType.text, "Error TimeSpan", "The longest allowed timespan for the first message on the queue (days.hours:minutes:seconds e.g 7.12:30:59)",
                    new AttributeRequired { Required = true }, new MessageRequired { Required = "Error TimeSpan is mandatory." }, $"{TestIdPrefix}msmq-errortimespan"),
                new SchemaRepeatWithTestId("SpecificQueues", "Specific queue settings", "Override thresholds for individual queues discovered on this MSMQ server.",
                    new List<ISchema>(1) { specificQueueAccordion }, MsmqSpecificQueueModelTemplate, $"{TestIdPrefix}msmq-repeat-specificqueues"),
                new SchemaRepeatWithTestId("ExcludeFilters", "Queue Filters", "Regular expression filters used to exclude or include queues by name.",
                    new List<ISchema>(1) { excludeFilterAccordion }, new ExcludeFilter { Filter = string.Empty, Enabled = true }, $"{TestIdPrefix}msmq-repeat-excludefilters")
            };
        }
    }
}
