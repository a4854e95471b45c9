/*
 * Builds the form description that a remote configuration page uses to edit the agent's settings,
 * and returns it as one JSON string. GetSchema is the only public entry point. It lays out five
 * top-level tabs and fills each from private builders that return lists of ISchema field
 * definitions, some nested inside tab or accordion containers. Field keys are dotted property
 * paths, and the HTML titles embed ng-hide, ng-show and {{ }} expressions over $AutoField.this
 * that read those same paths, so a key and the expressions naming it have to change together. The
 * class keeps no state, so every call builds a fresh tree.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings;
using Gallerel.MonitoringAgent.BizTalk.Models.TrackingSettings;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings.Enum;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    /// <summary>
    /// Holds no fields, and every method only allocates new schema objects and returns them, so the
    /// builders can be called in any order and any number of times without affecting one another.
    /// </summary>
    public static class RemoteConfigJsonHelper
    {
        /// <summary>
        /// Fills a root tab container with BizTalk, Health Check, Instance thresholds, Tracking and
        /// Settings, in that order of addition, then puts it in an AutoFieldsContainer and
        /// serializes it. highAvailability only changes the Agent Database section inside Settings.
        /// True gives a suspended-history retention that is always required, plus the auditing
        /// fields. False adds a UseMonitorAgentDatabase checkbox, and the connection string,
        /// retention and audit fields are tied to it through their On-Checkbox attributes.
        /// </summary>
        public static string GetSchema(bool highAvailability)
        {
            // The schema list starts empty and receives only the root tab container at the end.
            // The select expressions further down read $AutoField.values.CultureInfoList and
            // $AutoField.values.PortType, names that match this values slot holding a
            // BizTalkStaticValues.
            var container = new AutoFieldsContainer
            {
                schema = new List<ISchema>(),
                values = new BizTalkStaticValues()
            };

            // Root container of type tab. Each AddSchemaInContainer call on it adds one top-level
            // tab from an id, an HTML title string and the list of fields that tab holds.
            var schemaContainers = new SchemaContainers(ContainerType.tab);

            // Keys in this tab have no prefix, so they sit at the root of the edited object. That
            // is why the tab title can test $AutoField.this.Enabled and the filter titles index
            // $AutoField.this.ApplicationFilters and ResourceFilters. ConnectionString is required
            // and carries its own required message. Both filter repeats are given a BizTalkFilter
            // that is enabled and has an empty Filter.
            var bizTalkSettings = new List<ISchema>() {
                new SchemaInput("Enabled", FieldType.checkbox, "Enabled", "When checked, this configuration is monitored"),
                new SchemaInputAttrMsgs("ConnectionString", FieldType.text, "Connection String", "Connection String in use to connect with the BizTalk management database (BizTalkMgmtDb). Review at first the online Docs for additional info if you experience any connectivity issues", new AttributeRequired(){Required = true}, new MessageRequired() {Required = "Connection String is required"}),
                new SchemaRepeat("ApplicationFilters", "BizTalk Application(s) filter", "Whether the agent should include or exclude BizTalk Applications with a matching name using a RegEx (TIP: You can use a negative lookahead expression)", RepeatApplicationsFilterSchema("RegEx expression"), new BizTalkFilter() { Filter = string.Empty, Enabled = true }),
                new SchemaRepeat("ResourceFilters", "BizTalk Resources(s) filter", "Whether the agent should include or exclude BizTalk artifacts with a matching name using a RegEx (TIP: You can use a negative lookahead expression)", RepeatResourcesFilterSchema("RegEx expression"), new BizTalkFilter() { Filter = string.Empty, Enabled = true })
            };

            // The span is hidden while Enabled is checked, so the red ban icon appears beside
            // 'BizTalk' only when this configuration is switched off.
            schemaContainers.AddSchemaInContainer("tabBizTalk", $"<span ng-hide=\"$AutoField.this.Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> BizTalk", bizTalkSettings);

            #region Monitoring

            // Health Check is a tab container placed inside a one-item list, because
            // AddSchemaInContainer takes a List<ISchema> and the six inner tabs have to travel as
            // one ISchema.
            var monitoring = new List<ISchema>();
            var monitoringContainers = new SchemaContainers(ContainerType.tab);
            #region Misc
            // Misc, Spool and Tracking Data have no Enabled checkbox in their builders, so their
            // titles are plain text with no ban icon.
            monitoringContainers.AddSchemaInContainer("tabHealthCheck", "Misc", GetHealthCheckMiscTab());
            #endregion
            #region Assemblies
            // Each title with ng-hide on a HealthCheckConfiguration.<feature>.Enabled path shows
            // the ban icon only while that feature's own Enabled checkbox, built in the matching
            // Get...Tab method, is cleared.
            monitoringContainers.AddSchemaInContainer("tabAssemblies", $"<span ng-hide=\"$AutoField.this.HealthCheckConfiguration.Assemblies.Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Assemblies & Files", GetAssembliesTab());
            #endregion
            #region Spool
            monitoringContainers.AddSchemaInContainer("tabSpool", $"Spool", GetSpoolTab());
            #endregion
            #region TrackingData
            monitoringContainers.AddSchemaInContainer("tabTrackingData", $"Tracking Data", GetTrackingDataTab());
            #endregion
            #region SqlAgentJobs
            // The ng-hide path here must stay equal to the Enabled key built in
            // GetSqlAgentJobsTab, or the icon stops following the checkbox.
            monitoringContainers.AddSchemaInContainer("tabSqlAgentJobs", $"<span ng-hide=\"$AutoField.this.HealthCheckConfiguration.SqlAgentJobs.Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> SQL Agent Jobs", GetSqlAgentJobsTab());
            #endregion
            #region SSO
            // Same coupling as above, with the HealthCheckConfiguration.Sso.Enabled key from
            // GetSsoTab.
            monitoringContainers.AddSchemaInContainer("tabSso", $"<span ng-hide=\"$AutoField.this.HealthCheckConfiguration.Sso.Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> SSO", GetSsoTab());
            #endregion

            monitoring.Add(monitoringContainers);

            // The wrapped inner tab container becomes the second root tab, after BizTalk.
            schemaContainers.AddSchemaInContainer("tabHealthCheck", "Health Check", monitoring);
            #endregion

            #region Instances
            // Instance thresholds use the same pattern as Health Check, with an inner tab
            // container wrapped in a one-item list, here holding one tab per instance state.
            var instances = new List<ISchema>();

            var instancesContainers = new SchemaContainers(ContainerType.tab);
            // Each state gets its tab from GetInstancesThresholdTab, called with three strings.
            // The first is the root property holding its thresholds. The second is the Instances
            // constant used in help texts and for the title lookup. The third is the name of the
            // per-application list under that property. For Suspended this gives
            // SuspendedInstancesThreshold.Enabled, .WarningThreshold and the rest, plus the repeat
            // SuspendedInstancesThreshold.SpecificSuspendedInstancesThreshold.
            instancesContainers.AddSchemaInContainer("tabSuspendedInstances", $"<i class=\"far fa-fw fa-pause-circle\" title=\"Suspended instances, both resumable and not resumable\"></i></span> Suspended", GetInstancesThresholdTab("SuspendedInstancesThreshold", Instances.Suspended, "SpecificSuspendedInstancesThreshold"));
            // Suspended is the only state that takes the service-aware branch in
            // GetInstancesThresholdTab, because that branch tests instanceProperty against
            // 'SuspendedInstancesThreshold'. Active and the four states below use the generic
            // per-application repeat.
            instancesContainers.AddSchemaInContainer("tabActiveInstances", $"<i class=\"far fa-fw fa-running\" title=\"Active Instances\"></i></span> Active", GetInstancesThresholdTab("ActiveInstancesThreshold", Instances.Active, "SpecificActiveInstancesThreshold"));
            instancesContainers.AddSchemaInContainer("tabDehydratedInstances", $"<i class=\"far fa-fw fa-tint-slash\" title=\"Dehydrated orchestration instances\"></i></span> Dehydrated orchestrations", GetInstancesThresholdTab("DehydratedInstancesThreshold", Instances.Dehydrated, "SpecificDehydratedInstancesThreshold"));
            instancesContainers.AddSchemaInContainer("tabReadyToRunInstances", $"<i class=\"far fa-fw fa-play-circle\" title=\"Ready to run instances\"></i></span> Ready to run", GetInstancesThresholdTab("ReadyToRunInstancesThreshold", Instances.ReadyToRun, "SpecificReadyToRunInstancesThreshold"));
            instancesContainers.AddSchemaInContainer("tabRetryingInstances", $"<i class=\"far fa-fw fa-redo-alt\" title=\"Retrying instances\"></i></span> Retrying", GetInstancesThresholdTab("RetryingInstancesThreshold", Instances.Retrying, "SpecificRetryingInstancesThreshold"));
            // Scheduled is the only state whose new specific entries get different time spans:
            // SetSpecificTimeSpan gives it 23:59:59 and 2 days instead of 8 hours and 1 day.
            instancesContainers.AddSchemaInContainer("tabScheduledInstances", $"<i class=\"far fa-fw fa-calendar-alt\" title=\"Scheduled instances\"></i></span> Scheduled", GetInstancesThresholdTab("ScheduledInstancesThreshold", Instances.Scheduled, "SpecificScheduledInstancesThreshold"));

            instances.Add(instancesContainers);

            schemaContainers.AddSchemaInContainer("tabInstanceThresholds", "Instance thresholds", instances);
            #endregion

            #region Tracking

            // Tracking follows the same nesting, with an inner tab container in a one-item list.
            // It holds the pipeline, one-way and two-way port and orchestration tabs.
            var trackingSchema = new List<ISchema>();
            var trackingContainers = new SchemaContainers(ContainerType.tab);

            // Pipelines has no Enabled switch of its own, so its title has no ban icon. Each port
            // tab below hides its icon while its Tracking.<kind>.Enabled checkbox is set.
            trackingContainers.AddSchemaInContainer("trackingPipelinesTab", $"<i class=\"far fa-fw fa-bars\" title=\"Manage automatic tracking settings for Pipelines\"></i></span> Pipelines", GetTrackingPipelinesTab());
            trackingContainers.AddSchemaInContainer("trackingOneWayReceivePortsTab", $"<span ng-hide=\"$AutoField.this.Tracking.OneWayReceivePorts.Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span><i class=\"far fa-fw fa-sign-in\" title=\"Manage automatic tracking settings for one-way Receive Ports\"></i></span> One-way Receive Ports", GetTrackingOneWayReceivePortsTab());
            trackingContainers.AddSchemaInContainer("trackingTwoWayReceivePortsTab", $"<span ng-hide=\"$AutoField.this.Tracking.TwoWayReceivePorts.Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span><i class=\"far fa-fw fa-exchange-alt\" title=\"Manage automatic tracking settings for two-way Receive Ports\"></i></span> Two-way Receive Ports", GetTrackingTwoWayReceivePortsTab());
            // The two orchestration spans are complementary. ng-hide on
            // DisableOrchestrationTracking shows the eraser icon while tracking is left on, and
            // ng-show shows the snooze icon once it is disabled, so exactly one of them is
            // visible.
            trackingContainers.AddSchemaInContainer("trackingOrchestrationsTab", $"<span ng-hide=\"$AutoField.this.Tracking.DisableOrchestrationTracking\"><i class=\"far fa-fw fa-eraser text-danger\" title=\"Tracking for all Orchestrations within the BizTalk Server group is Enabled\"></i></span><span ng-show=\"$AutoField.this.Tracking.DisableOrchestrationTracking\"><i class=\"far fa-fw fa-snooze text-danger\" title=\"Tracking for all Orchestrations within the BizTalk Server group is Disabled\"></i></span> <i class=\"far fa-fw fa-sitemap\" title=\"Manage automatic tracking settings for Orchestrations\"></i></span> Orchestrations", GetTrackingOrchestrationsTab());
            trackingContainers.AddSchemaInContainer("trackingOneWaySendPortsTab", $"<span ng-hide=\"$AutoField.this.Tracking.OneWaySendPorts.Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span><i class=\"far fa-fw fa-sign-out\" title=\"Manage automatic tracking settings for one-way Send Ports\"></i></span> One-way Send Ports", GetTrackingOneWaySendPortsTab());
            trackingContainers.AddSchemaInContainer("trackingTwoWaySendPortsTab", $"<span ng-hide=\"$AutoField.this.Tracking.TwoWaySendPorts.Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span><i class=\"far fa-fw fa-exchange-alt\" title=\"Manage automatic tracking settings for two-way Send Ports\"></i></span> Two-way Send Ports", GetTrackingTwoWaySendPortsTab());

            trackingSchema.Add(trackingContainers);

            // Added fourth, after Instance thresholds, and before Settings is built below.
            schemaContainers.AddSchemaInContainer("tabTracking", "Tracking", trackingSchema);
            #endregion

            #region Settings
            // Settings fields sit at the root of the edited object. Environment and CSVDelimiter
            // are required text. CultureInfo is a select built from the entries of
            // $AutoField.values.CultureInfoList: the form '(key) as value for (key,value)' stores
            // the key and shows the value as the option label.
            var otherSettings = new List<ISchema>() {
                new SchemaInputAttrMsgs("Environment", FieldType.text, "Environment", "The Environment (Test/Prod/QA)", new AttributeRequired(){Required = true}, new MessageRequired() {Required = "Environment is required"}),
                new SchemaCheckbox("Debug", "Debug", "When enabled, the agent will write detailed debug information to the local log file. This option is disabled by default"),
                new SchemaSelect("CultureInfo", "Culture Information", "Culture information defines the culturally appropriate format of displaying dates and times", "(key) as value for (key,value) in $AutoField.values.CultureInfoList"),
                new SchemaInputAttrMsgs("CSVDelimiter", FieldType.text, "CSV Delimiter", "Set the character to use exporting data to CSV files", new AttributeRequired(){Required = true}, new MessageRequired() {Required = "CSV Delimiter is required"}),
            };

            // The same three keys, DaysToKeepSuspendedHistory, AuditIsEnabled and
            // DaysToKeepAudits, are edited in both branches. Only their validation and their link
            // to a checkbox differ.
            var dbSettingsSchema = new List<ISchema>();
            if (highAvailability)
            {
                // With high availability the retention is always required and limited to
                // 0..int.MaxValue. This branch has no database checkbox or connection string
                // field.
                dbSettingsSchema.Add(new SchemaInputAttrMsgs("DaysToKeepSuspendedHistory", FieldType.number, "Days to keep suspended history", "The number of days to keep history about suspended instances that have been terminated or resumed", new AttributeRequiredMaxMin() { Min = 0, Max = int.MaxValue, Required = true }, new MessageRequired() { Required = "Days to keep suspended history is required" }));
                dbSettingsSchema.Add(new SchemaCheckbox("AuditIsEnabled", "Enable Auditing", "When checked, Audit user operations that change the state of a Resource"));
                // Here the audit retention is a plain number input with no required or range
                // attribute.
                dbSettingsSchema.Add(new SchemaInput("DaysToKeepAudits", FieldType.number, "Days to keep Audit history", "The number of days to keep the Audit history"));
            }
            else
            {
                // Without high availability, UseMonitorAgentDatabase is the checkbox that the
                // following four fields name in their attribute constructors.
                dbSettingsSchema.Add(
                    new SchemaCheckbox("UseMonitorAgentDatabase", "Use Monitor Agent Database",
                        "Enable Monitor Agent Database to track statistics, including the history of suspended instances. This option is necessary to use the Auditing feature"));
                // AttrShowRequiredOnCheckbox is built from the UseMonitorAgentDatabase key, and
                // the required message attached is the one shown when that requirement fails.
                dbSettingsSchema.Add(new SchemaInputAttrMsgs("MonitorAgentConnectionString", FieldType.text, "Monitoring agent database connection string", "Connection string to the database where the monitoring agent stores statistics (default is 'Data Source=localhost;Initial Catalog=Gallerel_MonitoringAgent_BizTalk;Integrated Security=True;Encrypt=True;Trust Server Certificate=True')", new AttrShowRequiredOnCheckbox("UseMonitorAgentDatabase"), new MessageRequired() { Required = "Monitoring agent connection string is required" }));
                // The extra span in the help text is shown while the value is below 60. For
                // example, 30 shows the warning and 60 hides it. The attribute carries the same
                // bounds as the high-availability branch, passed as int.MaxValue then 0.
                dbSettingsSchema.Add(new SchemaInputAttrMsgs("DaysToKeepSuspendedHistory", FieldType.number, "Days to keep suspended history", "The number of days to keep history about suspended instances that have been terminated or resumed <span ng-show=\"$AutoField.this.DaysToKeepSuspendedHistory<60\"><br/> <i class=\"far fa-fw fa-triangle-exclamation text-warning\"></i> History can not be restored if set to a low number of days and than increased again</span>", new AttrShowRequiredMaxMinOnCheckbox("UseMonitorAgentDatabase", int.MaxValue, 0), new MessageRequired() { Required = "Days to keep suspended history is required" }));
                // AuditIsEnabled is built as a SchemaInputAttr checkbox rather than a plain
                // SchemaCheckbox, so it can carry the attribute that links it to
                // UseMonitorAgentDatabase.
                dbSettingsSchema.Add(new SchemaInputAttr("AuditIsEnabled", FieldType.checkbox, "Enable Auditing", "When checked, Audit user operations that change the state of a Resource", new AttributeShowOnCheckbox("UseMonitorAgentDatabase")));
                // Like the retention above, the audit retention takes the UseMonitorAgentDatabase
                // key with int.MaxValue and 0, and has its own required message.
                dbSettingsSchema.Add(new SchemaInputAttrMsgs("DaysToKeepAudits", FieldType.number, "Audit retention", "The number of days to keep the Audit history", new AttrShowRequiredMaxMinOnCheckbox("UseMonitorAgentDatabase", int.MaxValue, 0), new MessageRequired() { Required = "Days to keep Audit is required" }));
            }

            // The database fields get their own single-tab container. It is appended to the
            // Settings list after CSVDelimiter and before the checkboxes added below, so it sits
            // between them in list order.
            var dbSettingsContainers = new SchemaContainers(ContainerType.tab);
            dbSettingsContainers.AddSchemaInContainer("tabBizTalk", "Agent Database", dbSettingsSchema);

            otherSettings.Add(dbSettingsContainers);

            // Four root-level checkboxes follow the database tab.
            otherSettings.Add(new SchemaCheckbox("UseDetailedDescription", "Include detailed description", "Whether the agent should add a detailed description to resources, or not. When enabled, the amount of data sent between the BizTalk Monitoring Agent and Gallerel increases (Default=Disabled)"));
            // SuspendedInstancesByService is read again in
            // RepeatSpecificSuspendedInstancesThresholdSchema and its per-service child, where it
            // decides which suspended-instance fields are shown and which are required.
            otherSettings.Add(new SchemaCheckbox("SuspendedInstancesByService", "List suspended instances by service name", "BizTalk standard has a limit of only 5 BizTalk applications, and when this flag is enabled, messages are grouped by 'Service name' instead of 'Application name' (Default=Disabled)"));
            otherSettings.Add(new SchemaCheckbox("SuspendedMessagesBodyVisibility", "Allow downloading and viewing the Body of suspended messages", "Global setting for accessing the message context for resumable suspended messages"));
            otherSettings.Add(new SchemaCheckbox("SuspendedMessagesContextVisibility", "Allow downloading and viewing the Context Properties of suspended messages", "Global setting for accessing the message context for resumable suspended messages"));

            // The Settings title shows a bug icon only while Debug is checked.
            schemaContainers.AddSchemaInContainer("tabSettings", $"<span ng-show=\"$AutoField.this.Debug\"><i class=\"far fa-fw fa-bug text-warning\" title=\"Debug is enabled\"></i></span> Settings", otherSettings);
            #endregion

            // Only the root tab container goes into the schema list. Every other builder's output
            // reaches the JSON through it.
            container.AddSchema(schemaContainers);

            // Json.NET with default settings serializes the whole container, both the schema tree
            // and the values object, into the returned string.
            return JsonConvert.SerializeObject(container);
        }

        /// <summary>
        /// Returns two root-level checkboxes and no repeat. Their keys lack the Tracking prefix
        /// that the port tabs use.
        /// </summary>
        private static List<ISchema> GetTrackingPipelinesTab()
        {
            return new List<ISchema>()
            {
                new SchemaCheckbox("PipelineWarnForMissingTracking", "Warn for 'Track Events' disabled", "When enabled, the agent evaluates tracking settings for pipelines and warns when 'Port start and end events' and 'Message send and receive events' are disabled"),
                new SchemaCheckbox("PipelineWarnForFullTracking", "Warn for 'Track Message Bodies' enabled", "When enabled, the agent evaluates tracking settings for pipelines and warns when 'Message before pipeline processing' and/or 'Message after pipeline processing' are enabled"),
            };
        }

        /// <summary>
        /// A single checkbox whose key is the path the Orchestrations tab title tests to choose
        /// between the eraser and snooze icons.
        /// </summary>
        private static List<ISchema> GetTrackingOrchestrationsTab()
        {
            return new List<ISchema>()
            {
                new SchemaCheckbox("Tracking.DisableOrchestrationTracking", "Disable Orchestration Tracking", "When checked, the agent automatically disables Tracking for all Orchestrations within the BizTalk Server group"),
            };
        }

        /// <summary>
        /// Builds the Enabled and Description keys under Tracking.OneWayReceivePorts, then the
        /// Settings repeat whose entry layout comes from RepeatTrackingOneWaySchema with 'OneWay'.
        /// The object given to the repeat is enabled, has an empty Filters list and has all four
        /// receive-side tracking flags set.
        /// </summary>
        private static List<ISchema> GetTrackingOneWayReceivePortsTab()
        {
            return new List<ISchema>()
            {
                new SchemaCheckbox("Tracking.OneWayReceivePorts.Enabled", "Enable tracking for matching one-way Receive ports", "When checked, the agent automatically set the tracking for matching one-way receive ports according to the specification"),
                new SchemaInput("Tracking.OneWayReceivePorts.Description", FieldType.text, "Description", "User-friendly description for this tracking configuration"),
                new SchemaRepeat("Tracking.OneWayReceivePorts.Settings", "Tracking configurations", "List of Tracking configurations",RepeatTrackingOneWaySchema("RegEx expression", "OneWay"), new OneWayReceivePortTrackingsSetting(){Enabled = true, Filters = new List<BizTalkFilter>(), AfterReceivePipeline = true, BeforeReceivePipeline = true, TrackPropertiesAfterReceivePipeline = true, TrackPropertiesBeforeReceivePipeline = true})
            };
        }

        /// <summary>
        /// 'OneWaySend' is what makes RepeatTrackingOneWaySchema pick the send-side checkbox keys
        /// and the Tracking.OneWaySendPorts title paths. The object given to the repeat sets the
        /// four send-side flags.
        /// </summary>
        private static List<ISchema> GetTrackingOneWaySendPortsTab()
        {
            return new List<ISchema>()
            {
                new SchemaCheckbox("Tracking.OneWaySendPorts.Enabled", "Enable tracking for matching one-way Send ports", "When checked, the agent automatically set the tracking for matching one-way Send ports according to the specification"),
                new SchemaInput("Tracking.OneWaySendPorts.Description", FieldType.text, "Description", "User-friendly description for this tracking configuration"),
                new SchemaRepeat("Tracking.OneWaySendPorts.Settings", "Tracking configurations", "List of Tracking configurations",RepeatTrackingOneWaySchema("RegEx expression", "OneWaySend"), new OneWaySendPortTrackingsSetting(){Enabled = true, Filters = new List<BizTalkFilter>(), AfterSendPipeline = true, BeforeSendPipeline = true, TrackPropertiesAfterSendPipeline = true, TrackPropertiesBeforeSendPipeline = true})
            };
        }

        /// <summary>
        /// The object given to the repeat sets all eight flags, request (receive) and response
        /// (send) side, matching the eight checkboxes that RepeatTrackingTwoWaySchema always
        /// builds.
        /// </summary>
        private static List<ISchema> GetTrackingTwoWayReceivePortsTab()
        {
            return new List<ISchema>()
            {
                new SchemaCheckbox("Tracking.TwoWayReceivePorts.Enabled", "Enable tracking for matching two-way Receive ports", "When checked, the agent automatically set the tracking for matching two-way receive ports according to the specification"),
                new SchemaInput("Tracking.TwoWayReceivePorts.Description", FieldType.text, "Description", "User-friendly description for this tracking configuration"),
                new SchemaRepeat("Tracking.TwoWayReceivePorts.Settings", "Tracking configurations", "List of Tracking configurations",RepeatTrackingTwoWaySchema("RegEx expression", "TwoWay"), new TwoWayReceivePortTrackingsSetting(){Enabled = true, Filters = new List<BizTalkFilter>(), AfterReceivePipeline = true, BeforeReceivePipeline = true, TrackPropertiesAfterReceivePipeline = true, TrackPropertiesBeforeReceivePipeline = true, AfterSendPipeline = true, BeforeSendPipeline = true, TrackPropertiesAfterSendPipeline = true, TrackPropertiesBeforeSendPipeline = true})
            };
        }

        /// <summary>
        /// Differs from the two-way receive tab in its keys and in the 'TwoWaySend' typeName, which
        /// selects the send-side filter label and the Tracking.TwoWaySendPorts title paths.
        /// </summary>
        private static List<ISchema> GetTrackingTwoWaySendPortsTab()
        {
            return new List<ISchema>()
            {
                new SchemaCheckbox("Tracking.TwoWaySendPorts.Enabled", "Enable tracking for matching two-way Send ports", "When checked, the agent automatically set the tracking for matching two-way Send ports according to the specification"),
                new SchemaInput("Tracking.TwoWaySendPorts.Description", FieldType.text, "Description", "User-friendly description for this tracking configuration"),
                new SchemaRepeat("Tracking.TwoWaySendPorts.Settings", "Tracking configurations", "List of Tracking configurations",RepeatTrackingTwoWaySchema("RegEx expression", "TwoWaySend"), new TwoWayReceivePortTrackingsSetting(){Enabled = true, Filters = new List<BizTalkFilter>(), AfterReceivePipeline = true, BeforeReceivePipeline = true, TrackPropertiesAfterReceivePipeline = true, TrackPropertiesBeforeReceivePipeline = true, AfterSendPipeline = true, BeforeSendPipeline = true, TrackPropertiesAfterSendPipeline = true, TrackPropertiesBeforeSendPipeline = true})
            };
        }

        /// <summary>
        /// Every value is a required number in 0..int.MaxValue. Orphaned DTA instances and the two
        /// reference-count checks each take a warning and an error threshold. The throttling limit
        /// takes only a warning threshold, described in minutes.
        /// </summary>
        private static List<ISchema> GetHealthCheckMiscTab()
        {
            return new List<ISchema>()
            {
                new SchemaInputAttrMsgs("HealthCheckConfiguration.OrphanedInstances.WarningThreshold", FieldType.number, "Orphaned DTA service instances - Warning threshold", "This is the number of orphaned DTA service instances required to trigger a warning alert", new AttributeRequiredMaxMin() { Min = 0, Max = int.MaxValue, Required = true }, new MessageRequired() { Required = "Warning threshold is required" }),
                new SchemaInputAttrMsgs("HealthCheckConfiguration.OrphanedInstances.ErrorThreshold", FieldType.number, "Orphaned DTA service instances - Error threshold", "This is the number of orphaned DTA service instances required to trigger an error alert", new AttributeRequiredMaxMin() { Min = 0, Max = int.MaxValue, Required = true }, new MessageRequired() { Required = "Error threshold is required" }),
                new SchemaInputAttrMsgs("HealthCheckConfiguration.MessagesWithNegativeRefCount.WarningThreshold", FieldType.number, "Messages with Negative Ref Count - Warning threshold", "This is the number of messages with a negative reference count needed to trigger a warning alert", new AttributeRequiredMaxMin() { Min = 0, Max = int.MaxValue, Required = true }, new MessageRequired() { Required = "Warning threshold is required" }),
                new SchemaInputAttrMsgs("HealthCheckConfiguration.MessagesWithNegativeRefCount.ErrorThreshold", FieldType.number, "Messages with Negative Ref Count - Error threshold", "This is the number of messages with a negative reference count needed to trigger an error alert", new AttributeRequiredMaxMin() { Min = 0, Max = int.MaxValue, Required = true }, new MessageRequired() { Required = "Error threshold is required" }),
                new SchemaInputAttrMsgs("HealthCheckConfiguration.MessagesWithoutRefCount.WarningThreshold", FieldType.number, "Messages without Ref Count - Warning threshold", "This is the number of messages without a reference count necessary to trigger a warning alert", new AttributeRequiredMaxMin() { Min = 0, Max = int.MaxValue, Required = true }, new MessageRequired() { Required = "Warning threshold is required" }),
                new SchemaInputAttrMsgs("HealthCheckConfiguration.MessagesWithoutRefCount.ErrorThreshold", FieldType.number, "Messages without Ref Count - Error threshold", "This is the number of messages without a reference count necessary to trigger an error alert", new AttributeRequiredMaxMin() { Min = 0, Max = int.MaxValue, Required = true }, new MessageRequired() { Required = "Error threshold is required" }),
                new SchemaInputAttrMsgs("HealthCheckConfiguration.ThrottlingLimit.WarningThreshold", FieldType.number, "Throttling limit - Warning threshold", "This is the throttling limit in minutes that must be reached before a warning is triggered", new AttributeRequiredMaxMin() { Min = 0, Max = int.MaxValue, Required = true }, new MessageRequired() { Required = "Throttlingh Warning threshold is required" }),
            };
        }

        /// <summary>
        /// All keys live under HealthCheckConfiguration.Assemblies. Enabled and the three folder or
        /// configuration flags are plain checkboxes. CheckCumulativeUpdates carries the custom show
        /// attribute, and the filter list uses RepeatAssembliesFilterSchema.
        /// </summary>
        private static List<ISchema> GetAssembliesTab()
        {
            // An empty checkbox name plus an explicit NgShow replaces the single-checkbox
            // condition with a full path expression. Here the cumulative-updates option is shown
            // only while Assemblies.Enabled is checked.
            var summaries = new AttributeShowOnCheckbox(string.Empty)
            {
                NgShow = "$AutoField.this.HealthCheckConfiguration.Assemblies.Enabled"
            };

            var schema = new List<ISchema>() {
                new SchemaCheckbox("HealthCheckConfiguration.Assemblies.Enabled", "Enabled", "When checked, monitor all the BizTalk Servers in the group according to the specified options"),
                new SchemaCheckbox("HealthCheckConfiguration.Assemblies.CheckPipelineFolder", $"Compare 'Pipeline Components' folder", "When checked, include the BizTalk Server Pipeline Components folder in the monitoring"),
                new SchemaCheckbox("HealthCheckConfiguration.Assemblies.CheckBizTalkConfiguration", $"Compare configuration files", "When checked, include the BizTalk configuration files in the monitoring"),
                new SchemaCheckbox("HealthCheckConfiguration.Assemblies.CheckInstallationFolder", $"Compare the installation folder", "When checked, include the BizTalk Server installation folder in the monitoring"),
                new SchemaInputAttr("HealthCheckConfiguration.Assemblies.CheckCumulativeUpdates", FieldType.checkbox,"Compare cumulative updates", "When checked, include installed BizTalk cumulative updates from all processing hosts in the run-time configuration comparison. The latest CU must be identical across all hosts",summaries),
                new SchemaRepeat("HealthCheckConfiguration.Assemblies.AssemblyFilters", "Filter", "Use a RegEx to include or exclude files and assemblies (TIP: You can use a negative lookahead expression)", RepeatAssembliesFilterSchema("Exclude options"), new BizTalkFilter() { Filter = string.Empty, Enabled = true }),
            };

            return schema;
        }

        /// <summary>
        /// Describes one entry of the assembly filter list: an Enabled checkbox and a required
        /// Filter whose help text is the description argument. The caller passes 'Exclude options'.
        /// </summary>
        private static List<ISchema> RepeatAssembliesFilterSchema(string description = "")
        {

            // An accordion container, so each list entry gets its own collapsible section titled
            // from that entry.
            var containers = new SchemaContainers(ContainerType.accordion);

            var filterSchema = new List<ISchema>()
            {
                new SchemaInput("Enabled", FieldType.checkbox, $"Enabled", $"When checked, this RegEx is in use"),
                new SchemaInputAttrMsgs("Filter", FieldType.text, $"Filter expression", description, new AttributeRequired(){Required = true}, new MessageRequired() {Required = "Filter is required"}),
            };

            // $index is the position of the entry being drawn, so entry 2 reads
            // AssemblyFilters[2].Enabled and .Filter. The keys inside the entry are relative
            // (Enabled, Filter), while the title has to spell out the full path from the root.
            containers.AddSchemaInContainer("accordionRepeatAssembliesFilterSchema", $"<span ng-hide=\"$AutoField.this.HealthCheckConfiguration.Assemblies.AssemblyFilters[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Filter: {{$AutoField.this.HealthCheckConfiguration.Assemblies.AssemblyFilters[$index].Filter}}", filterSchema);

            // Returned as a one-item list because SchemaRepeat takes a List<ISchema> as its entry
            // layout.
            var containerSchema = new List<ISchema>()
            {
                containers
            };

            return containerSchema;
        }

        /// <summary>
        /// Builds the layout of one one-way tracking configuration. Enabled and Description are
        /// shared by both kinds, and typeName picks the receive or send flags, the filter repeat
        /// and the title path. If typeName matches neither 'OneWay' nor 'OneWaySend', nothing is
        /// added to the accordion, and the returned list holds an accordion with no section.
        /// </summary>
        private static List<ISchema> RepeatTrackingOneWaySchema(string description = "", string typeName = "")
        {

            var containers = new SchemaContainers(ContainerType.accordion);

            var schema = new List<ISchema>()
            {
                new SchemaInput("Enabled", FieldType.checkbox, $"Enabled", $"When checked, this RegEx is in use"),
                new SchemaInput("Description", FieldType.text, $"Description", $"User-friendly description for this configuration")
            };

            // typeName is checked with Strings.Compare, passing true as its third argument.
            // 'OneWay' is tested first, so the send branch runs only when that test fails.
            if (Strings.Compare(typeName, "OneWay", true))
            {
                schema.Add(new SchemaCheckbox("BeforeReceivePipeline", $"Request message before port processing", "When checked, the agent automatically enables Tracking for matching one-way ports"));
                schema.Add(new SchemaCheckbox("AfterReceivePipeline", $"Request message after port processing", "When checked, the agent automatically enables Tracking for matching one-way ports"));
                schema.Add(new SchemaCheckbox("TrackPropertiesBeforeReceivePipeline", $"Request properties before port processing", "When checked, the agent automatically enables Tracking for matching one-way ports"));
                schema.Add(new SchemaCheckbox("TrackPropertiesAfterReceivePipeline", $"Request properties after port processing", "When checked, the agent automatically enables Tracking for matching one-way ports"));
                // Each configuration owns its own Filters list. typeName is passed on so
                // RepeatFilterTrackingSchema builds titles that index into the matching port
                // collection.
                schema.Add(new SchemaRepeat("Filters", $"One-way Receive Ports to match", $"Add one or more RegEx filter configurations", RepeatFilterTrackingSchema(description, typeName), new BizTalkFilter() { Filter = string.Empty, Enabled = true }));
                // The number in brackets is the length of this configuration's Filters array. With
                // three filters and the description Inbound, the section reads 'Configuration
                // name: Inbound (3)'.
                containers.AddSchemaInContainer("accordionRepeatTrackingOneWayReceiveSchema", $"<span ng-hide=\"$AutoField.this.Tracking.OneWayReceivePorts.Settings[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Configuration name: {{$AutoField.this.Tracking.OneWayReceivePorts.Settings[$index].Description}} ({{$AutoField.this.Tracking.OneWayReceivePorts.Settings[$index].Filters.length}})", schema);
            }
            else if (Strings.Compare(typeName, "OneWaySend", true))
            {
                schema.Add(new SchemaCheckbox("BeforeSendPipeline", $"Request message before port processing", "When checked, the agent automatically enables Tracking for matching one-way ports"));
                schema.Add(new SchemaCheckbox("AfterSendPipeline", $"Request message after port processing", "When checked, the agent automatically enables Tracking for matching one-way ports"));
                schema.Add(new SchemaCheckbox("TrackPropertiesBeforeSendPipeline", $"Request properties before port processing", "When checked, the agent automatically enables Tracking for matching one-way ports"));
                schema.Add(new SchemaCheckbox("TrackPropertiesAfterSendPipeline", $"Request properties after port processing", "When checked, the agent automatically enables Tracking for matching one-way ports"));
                schema.Add(new SchemaRepeat("Filters", $"One-way Send Ports to match", $"Add one or more RegEx filter configurations", RepeatFilterTrackingSchema(description, typeName), new BizTalkFilter() { Filter = string.Empty, Enabled = true }));
                // Same title pattern as the receive branch, reading from
                // Tracking.OneWaySendPorts.Settings.
                containers.AddSchemaInContainer("accordionRepeatTrackingOneWaySendSchema", $"<span ng-hide=\"$AutoField.this.Tracking.OneWaySendPorts.Settings[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Configuration name: {{$AutoField.this.Tracking.OneWaySendPorts.Settings[$index].Description}} ({{$AutoField.this.Tracking.OneWaySendPorts.Settings[$index].Filters.length}})", schema);
            }

            var containerSchema = new List<ISchema>()
            {
                containers
            };

            return containerSchema;
        }

        /// <summary>
        /// All eight request and response flags are common to both two-way kinds, so only the
        /// filter repeat and the accordion title depend on typeName. The two checks are separate
        /// ifs, and a typeName that matches neither leaves the accordion with no section.
        /// </summary>
        private static List<ISchema> RepeatTrackingTwoWaySchema(string description = "", string typeName = "")
        {
            var containers = new SchemaContainers(ContainerType.accordion);

            // This entry's Enabled help text talks of the configuration, not of a RegEx as in the
            // one-way layout.
            var schema = new List<ISchema>()
            {
                new SchemaInput("Enabled", FieldType.checkbox, $"Enabled", $"When checked, this configuration is in use"),
                new SchemaInput("Description", FieldType.text, $"Description", $"User-friendly description for this configuration"),
                new SchemaCheckbox("BeforeReceivePipeline", $"Request message before port processing", "When checked, the agent automatically enables Tracking for matching two-way ports"),
                new SchemaCheckbox("AfterReceivePipeline", $"Request message after port processing", "When checked, the agent automatically enables Tracking for matching two-way ports"),
                new SchemaCheckbox("BeforeSendPipeline", $"Response message before port processing", "When checked, the agent automatically enables Tracking for matching two-way ports"),
                new SchemaCheckbox("AfterSendPipeline", $"Response  message after port processing", "When checked, the agent automatically enables Tracking for matching two-way ports"),
                new SchemaCheckbox("TrackPropertiesBeforeReceivePipeline", $"Request properties before port processing", "When checked, the agent automatically enables Tracking for matching two-way ports"),
                new SchemaCheckbox("TrackPropertiesAfterReceivePipeline", $"Request properties after port processing", "When checked, the agent automatically enables Tracking for matching two-way ports"),
                new SchemaCheckbox("TrackPropertiesBeforeSendPipeline", $"Response properties before port processing", "When checked, the agent automatically enables Tracking for matching two-way ports"),
                new SchemaCheckbox("TrackPropertiesAfterSendPipeline", $"Response properties after port processing", "When checked, the agent automatically enables Tracking for matching two-way ports")
            };

            // 'TwoWay' selects the receive-port paths under Tracking.TwoWayReceivePorts.
            if (Strings.Compare(typeName, "TwoWay", true))
            {
                schema.Add(new SchemaRepeat("Filters", $"Two-way Receive Ports to match", $"Add one or more RegEx filter configurations", RepeatFilterTrackingSchema(description, typeName), new BizTalkFilter() { Filter = string.Empty, Enabled = true }));
                containers.AddSchemaInContainer("accordionRepeatTrackingReceiveTwoWaySchema", $"<span ng-hide=\"$AutoField.this.Tracking.TwoWayReceivePorts.Settings[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Configuration name: {{$AutoField.this.Tracking.TwoWayReceivePorts.Settings[$index].Description}} ({{$AutoField.this.Tracking.TwoWayReceivePorts.Settings[$index].Filters.length}})", schema);
            }

            // 'TwoWaySend' selects the send-port paths under Tracking.TwoWaySendPorts.
            if (Strings.Compare(typeName, "TwoWaySend", true))
            {
                schema.Add(new SchemaRepeat("Filters", $"Two-way Send Ports to match", $"Add one or more RegEx filter configurations", RepeatFilterTrackingSchema(description, typeName), new BizTalkFilter() { Filter = string.Empty, Enabled = true }));
                containers.AddSchemaInContainer("accordionRepeatTrackingSendTwoWaySchema", $"<span ng-hide=\"$AutoField.this.Tracking.TwoWaySendPorts.Settings[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Configuration name: {{$AutoField.this.Tracking.TwoWaySendPorts.Settings[$index].Description}} ({{$AutoField.this.Tracking.TwoWaySendPorts.Settings[$index].Filters.length}})", schema);
            }

            var containerSchema = new List<ISchema>()
            {
                containers
            };

            return containerSchema;
        }

        /// <summary>
        /// Layout of one filter inside a tracking configuration: Enabled plus a required Filter. It
        /// sits two repeats deep, so the title uses $parent.$index for the owning configuration and
        /// $index for the filter. The third filter of the first configuration reads
        /// Settings[0].Filters[2]. typeName picks which of the four port collections the title
        /// reads, and any other value leaves the accordion with no section.
        /// </summary>
        private static List<ISchema> RepeatFilterTrackingSchema(string description = "", string typeName = "")
        {

            var containers = new SchemaContainers(ContainerType.accordion);

            var schema = new List<ISchema>()
            {
                new SchemaInput("Enabled", FieldType.checkbox, $"Enabled", $"When checked, this RegEx is in use"),
                new SchemaInputAttrMsgs("Filter", FieldType.text, $"Filter expression", description, new AttributeRequired(){Required = true}, new MessageRequired() {Required = "Filter is required"})
            };

            if (Strings.Compare(typeName, "OneWay", true))
            {
                containers.AddSchemaInContainer("accordionRepeatOneWayReceiveTrackingSchema", $"<span ng-hide=\"$AutoField.this.Tracking.OneWayReceivePorts.Settings[$parent.$index].Filters[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Filter: {{$AutoField.this.Tracking.OneWayReceivePorts.Settings[$parent.$index].Filters[$index].Filter}}", schema);
            }
            else if (Strings.Compare(typeName, "TwoWay", true))
            {
                containers.AddSchemaInContainer("accordionRepeatTwoWayReceiveTrackingSchema", $"<span ng-hide=\"$AutoField.this.Tracking.TwoWayReceivePorts.Settings[$parent.$index].Filters[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Filter: {{$AutoField.this.Tracking.TwoWayReceivePorts.Settings[$parent.$index].Filters[$index].Filter}}", schema);
            }
            else if (Strings.Compare(typeName, "OneWaySend", true))
            {
                containers.AddSchemaInContainer("accordionRepeatOneWaySendTrackingSchema", $"<span ng-hide=\"$AutoField.this.Tracking.OneWaySendPorts.Settings[$parent.$index].Filters[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Filter: {{$AutoField.this.Tracking.OneWaySendPorts.Settings[$parent.$index].Filters[$index].Filter}}", schema);
            }
            else if (Strings.Compare(typeName, "TwoWaySend", true))
            {
                containers.AddSchemaInContainer("accordionRepeatTwoWaySendTrackingSchema", $"<span ng-hide=\"$AutoField.this.Tracking.TwoWaySendPorts.Settings[$parent.$index].Filters[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Filter: {{$AutoField.this.Tracking.TwoWaySendPorts.Settings[$parent.$index].Filters[$index].Filter}}", schema);
            }

            var containerSchema = new List<ISchema>()
            {
                containers
            };

            return containerSchema;
        }

        /// <summary>
        /// Entry layout for the root-level ApplicationFilters list: Enabled plus a required Filter,
        /// with the section titled by the entry's own Filter through $index.
        /// </summary>
        private static List<ISchema> RepeatApplicationsFilterSchema(string description = "")
        {

            var containers = new SchemaContainers(ContainerType.accordion);

            var schema = new List<ISchema>()
            {
                new SchemaInput("Enabled", FieldType.checkbox, $"Enabled", $"When checked, this RegEx is in use"),
                new SchemaInputAttrMsgs("Filter", FieldType.text, $"Filter expression", description, new AttributeRequired(){Required = true}, new MessageRequired() {Required = "Filter is required"})
            };

            containers.AddSchemaInContainer("accordionRepeatApplicationsFilterSchema", $"<span ng-hide=\"$AutoField.this.ApplicationFilters[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Filter: {{$AutoField.this.ApplicationFilters[$index].Filter}}", schema);

            var qbasedNamingSchema = new List<ISchema>()
            {
                containers
            };

            return qbasedNamingSchema;
        }

        /// <summary>
        /// Same fields as the applications filter. Only the accordion id and the ResourceFilters
        /// path in the title differ, and that path has to match the repeat key used in GetSchema.
        /// </summary>
        private static List<ISchema> RepeatResourcesFilterSchema(string description = "")
        {

            var containers = new SchemaContainers(ContainerType.accordion);

            var schema = new List<ISchema>()
            {
                new SchemaInput("Enabled", FieldType.checkbox, $"Enabled", $"When checked, this RegEx is in use"),
                new SchemaInputAttrMsgs("Filter", FieldType.text, $"Filter expression", description, new AttributeRequired(){Required = true}, new MessageRequired() {Required = "Filter is required"})
            };

            containers.AddSchemaInContainer("accordionRepeatResourcesFilterSchema", $"<span ng-hide=\"$AutoField.this.ResourceFilters[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Filter: {{$AutoField.this.ResourceFilters[$index].Filter}}", schema);

            var qbasedNamingSchema = new List<ISchema>()
            {
                containers
            };

            return qbasedNamingSchema;
        }

        /// <summary>
        /// Thresholds are required counts in 0..int.MaxValue. Grace times are required text in
        /// days.hours:minutes:seconds, so eight hours is 0.08:00:00. Only a required check is
        /// attached to those text fields.
        /// </summary>
        private static List<ISchema> GetSpoolTab()
        {
            return new List<ISchema>()
            {
                new SchemaInputAttrMsgs("HealthCheckConfiguration.Spool.WarningThreshold", FieldType.number, "Spool count - Warning threshold", "The number of posts in the BizTalk Message Box Spool table required to trigger Warning alert", new AttributeRequiredMaxMin() { Min = 0, Max = int.MaxValue, Required = true }, new MessageRequired() { Required = "Warning threshold is required" }),
                new SchemaInputAttrMsgs("HealthCheckConfiguration.Spool.WarningGraceTime", FieldType.text, "Warning grace time span", "The grace time before a Warning alert is raised. Format (days.hours:minutes:seconds e.g. 7.12:30:59)", new AttributeRequired(){Required = true}, new MessageRequired() {Required = "Warning grace Time Span is required"}),
                new SchemaInputAttrMsgs("HealthCheckConfiguration.Spool.ErrorThreshold", FieldType.number, "Spool count - Error threshold", "The number of posts in the BizTalk Message Box Spool table to trigger Error alert", new AttributeRequiredMaxMin() { Min = 0, Max = int.MaxValue, Required = true }, new MessageRequired() { Required = "Error threshold is required" }),
                new SchemaInputAttrMsgs("HealthCheckConfiguration.Spool.ErrorGraceTime", FieldType.text, "Error grace time span", "The grace time before an Error alert is raised. Format (days.hours:minutes:seconds e.g. 7.12:30:59)", new AttributeRequired(){Required = true}, new MessageRequired() {Required = "Error grace Time Span is required"}),
            };
        }

        /// <summary>
        /// Same four-field layout as the Spool tab, keyed under
        /// HealthCheckConfiguration.TrackingData.
        /// </summary>
        private static List<ISchema> GetTrackingDataTab()
        {
            return new List<ISchema>()
            {
                new SchemaInputAttrMsgs("HealthCheckConfiguration.TrackingData.WarningThreshold", FieldType.number, "Tracking Data count - Warning threshold", "The number of posts in the BizTalk Message Box Tracking Data table required to trigger Warning alert", new AttributeRequiredMaxMin() { Min = 0, Max = int.MaxValue, Required = true }, new MessageRequired() { Required = "Warning threshold is required" }),
                new SchemaInputAttrMsgs("HealthCheckConfiguration.TrackingData.WarningGraceTime", FieldType.text, "Warning grace time span", "The grace time before a Warning alert is raised. Format (days.hours:minutes:seconds e.g. 7.12:30:59)", new AttributeRequired(){Required = true}, new MessageRequired() {Required = "Warning grace Time Span is required"}),
                new SchemaInputAttrMsgs("HealthCheckConfiguration.TrackingData.ErrorThreshold", FieldType.number, "Tracking Data count - Error threshold", "The number of posts in the BizTalk Message Box Tracking Data table to trigger Error alert", new AttributeRequiredMaxMin() { Min = 0, Max = int.MaxValue, Required = true }, new MessageRequired() { Required = "Error threshold is required" }),
                new SchemaInputAttrMsgs("HealthCheckConfiguration.TrackingData.ErrorGraceTime", FieldType.text, "Error grace time span", "The grace time before an Error alert is raised. Format (days.hours:minutes:seconds e.g. 7.12:30:59)", new AttributeRequired(){Required = true}, new MessageRequired() {Required = "Error grace Time Span is required"}),
            };
        }

        /// <summary>
        /// An Enabled switch plus a repeat of per-job overrides. A new override starts enabled,
        /// with an empty job name, not ignored and not overriding the expected state, and with
        /// ExpectedEnabled already true.
        /// </summary>
        private static List<ISchema> GetSqlAgentJobsTab()
        {
            return new List<ISchema>()
            {
                new SchemaCheckbox("HealthCheckConfiguration.SqlAgentJobs.Enabled", "Enabled", "When checked, the agent monitors BizTalk-related SQL Server Agent jobs. Each job is evaluated against its expected BizTalk behavior, so jobs that are disabled by design are not flagged, while jobs enabled against the design, failed runs, and stopped continuous jobs are reported"),
                new SchemaRepeat("HealthCheckConfiguration.SqlAgentJobs.Overrides", "Per-job overrides", "Optionally exclude specific jobs from monitoring or override their expected enabled state for a customized environment", RepeatSqlAgentJobOverrideSchema(), new SqlAgentJobOverride() { Enabled = true, Filter = string.Empty, Ignore = false, OverrideExpectedState = false, ExpectedEnabled = true })
            };
        }

        /// <summary>
        /// Layout of one override: job name, description, and the three checkboxes whose visibility
        /// depends on each other through the two NgShow expressions below.
        /// </summary>
        private static List<ISchema> RepeatSqlAgentJobOverrideSchema()
        {

            var containers = new SchemaContainers(ContainerType.accordion);

            // Checking Ignore hides the state-override checkbox, so an excluded job shows only its
            // switch, name, description and Ignore.
            var overrideExpectedStateAttr = new AttributeShowOnCheckbox(string.Empty) { NgShow = "!$AutoField.this.HealthCheckConfiguration.SqlAgentJobs.Overrides[$index].Ignore" };
            // Cases: with Ignore on, both state checkboxes are hidden. With Ignore off and
            // OverrideExpectedState off, only OverrideExpectedState shows. With Ignore off and
            // OverrideExpectedState on, both show.
            var expectedEnabledAttr = new AttributeShowOnCheckbox(string.Empty) { NgShow = "$AutoField.this.HealthCheckConfiguration.SqlAgentJobs.Overrides[$index].OverrideExpectedState && !$AutoField.this.HealthCheckConfiguration.SqlAgentJobs.Overrides[$index].Ignore" };

            var schema = new List<ISchema>()
            {
                new SchemaInput("Enabled", FieldType.checkbox, "Enabled", "When checked, this override is applied"),
                new SchemaInputAttrMsgs("Filter", FieldType.text, "Job name", "The SQL Agent job name to match. Use either the exact installed name or the canonical name without the database suffix (for example 'MessageBox_Message_Cleanup')", new AttributeRequired(){Required = true}, new MessageRequired() {Required = "Job name is required"}),
                new SchemaInput("Description", FieldType.text, "Description", "User-friendly description for this override"),
                new SchemaCheckbox("Ignore", "Exclude from monitoring", "When checked, matching jobs are excluded from monitoring entirely"),
                new SchemaInputAttr("OverrideExpectedState", FieldType.checkbox, "Override expected state", "When checked, use the expected enabled state below instead of the built-in default for the matching job(s)", overrideExpectedStateAttr),
                new SchemaInputAttr("ExpectedEnabled", FieldType.checkbox, "Expected to be enabled", "When checked, matching jobs are expected to be enabled; otherwise they are expected to be disabled", expectedEnabledAttr)
            };

            // Each override section is titled by its Filter, the job name entered for that entry.
            containers.AddSchemaInContainer("accordionRepeatSqlAgentJobOverrideSchema", $"<span ng-hide=\"$AutoField.this.HealthCheckConfiguration.SqlAgentJobs.Overrides[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Job override: {{$AutoField.this.HealthCheckConfiguration.SqlAgentJobs.Overrides[$index].Filter}}", schema);

            var overrideSchema = new List<ISchema>()
            {
                containers
            };

            return overrideSchema;
        }

        /// <summary>
        /// A single Enabled checkbox, whose key the SSO tab title tests for its ban icon.
        /// </summary>
        private static List<ISchema> GetSsoTab()
        {
            return new List<ISchema>()
            {
                new SchemaCheckbox("HealthCheckConfiguration.Sso.Enabled", "Enabled", "When checked, the agent monitors the Enterprise Single Sign-On (SSO) system through the local SSO client and reports whether SSO is online and the master secret server is running. Works even when the master secret server is a different machine than the agent host"),
            };
        }

        /// <summary>
        /// Returns the Filter field alone, without the Enabled checkbox or the accordion wrapper
        /// that the other filter builders add.
        /// </summary>
        private static List<ISchema> RepeatFilterSchema(string description = "")
        {
            return new List<ISchema>()
            {
                new SchemaInputAttrMsgs("Filter", FieldType.text, $"Filter expression", description, new AttributeRequired(){Required = true}, new MessageRequired() {Required = "Filter is required"})
            };
        }

        /// <summary>
        /// Common fields for every instance state, keyed under instanceProperty.
        /// 'ActiveInstancesThreshold' yields ActiveInstancesThreshold.Enabled, .WarningThreshold,
        /// .ErrorThreshold, .WarningTimeSpan and .ErrorTimeSpan. instanceName only goes into labels
        /// and help text. Counts are required within 0..int.MaxValue, and time spans are required
        /// text in days.hours:minutes:seconds form.
        /// </summary>
        private static List<ISchema> GetSchemaInputAttrMsgsForInstances(string instanceProperty, string instanceName)
        {
            return new List<ISchema>()
            {
                new SchemaCheckbox($"{instanceProperty}.Enabled", "Enabled", $"When checked, the agent evaluates the state for '{instanceName}'"),
                new SchemaInputAttrMsgs($"{instanceProperty}.WarningThreshold", FieldType.number, "Warning count", $"If the number of {instanceName} is higher than the specified value, a Warning alert is raised", new AttributeRequiredMaxMin() { Min = 0, Max = int.MaxValue, Required = true }, new MessageRequired() { Required = "Warning count is required" }),
                new SchemaInputAttrMsgs($"{instanceProperty}.ErrorThreshold", FieldType.number, "Error count", $"If the number of {instanceName} is higher than the specified value, an Error alert is raised", new AttributeRequiredMaxMin() { Min = 0, Max = int.MaxValue, Required = true }, new MessageRequired() { Required = "Error count is required" }),
                new SchemaInputAttrMsgs($"{instanceProperty}.WarningTimeSpan", FieldType.text, "Warning time span", $"The longest allowed time for instances to be as {instanceName}, before a Warning alert is raised. Format (days.hours:minutes:seconds e.g. 7.12:30:59)", new AttributeRequired(){Required = true}, new MessageRequired() {Required = "Warning Time Span is required"}),
                new SchemaInputAttrMsgs($"{instanceProperty}.ErrorTimeSpan", FieldType.text, $"Error time span", $"The longest allowed time for instances to be as {instanceName}, before an Error alert is raised. (days.hours:minutes:seconds e.g. 7.12:30:59)", new AttributeRequired(){Required = true}, new MessageRequired() {Required = "Error Time Span is required"}),
            };
        }

        /// <summary>
        /// Entry layout for one application in the suspended list, driven by the root
        /// SuspendedInstancesByService checkbox. With it off, the entry is an ordinary
        /// per-application threshold. With it on, the entry either uses global thresholds with
        /// per-service entries or keeps its own thresholds.
        /// </summary>
        private static List<ISchema> RepeatSpecificSuspendedInstancesThresholdSchema()
        {

            var schema = new List<ISchema>()
            {
                new SchemaInputAttrMsgs("ApplicationName", FieldType.text, "Application Name", "The name of the specific application", new AttributeRequired(){Required = true}, new MessageRequired() {Required = "Application name is required"})
            };

            // Shows UseGlobalThresholds and the per-service list only in by-service mode.
            var useGlobalThresholdsAttr = new AttributeShowOnCheckbox(string.Empty) { NgShow = "$AutoField.this.SuspendedInstancesByService" };
            // $data is the entry being drawn. Thresholds are shown and required when by-service
            // mode is off, or when this entry does not use global thresholds. With by-service on
            // and UseGlobalThresholds on, they are hidden and not required. In every other case
            // they are visible and required.
            var notUseGlobalThresholdsAttr = new AttrShowRequiredOnCheckbox(string.Empty) { NgShow = "!$AutoField.this.SuspendedInstancesByService || !$data.UseGlobalThresholds", NgRequired = "!$AutoField.this.SuspendedInstancesByService || !$data.UseGlobalThresholds" };

            // The MessageRequired is empty, since the attribute used here only sets visibility and
            // the checkbox has no required rule to report.
            schema.Add(new SchemaInputAttrMsgs("UseGlobalThresholds", FieldType.checkbox, "Use global thresholds", "If checked the services in the application will use the global thresholds", useGlobalThresholdsAttr, new MessageRequired() { }));
            schema.Add(new SchemaInputAttrMsgs("WarningThreshold", FieldType.number, "Warning count", "If the number of suspended instances exceeds the specified limit, a warning alert will be triggered.", notUseGlobalThresholdsAttr, new MessageRequired() { Required = "Warning count is required" }));
            schema.Add(new SchemaInputAttrMsgs("ErrorThreshold", FieldType.number, "Error count", "If the number of suspended instances exceeds the specified limit, an error alert will be triggered.", notUseGlobalThresholdsAttr, new MessageRequired() { Required = "Error count is required" }));
            schema.Add(new SchemaInputAttrMsgs("WarningTimeSpan", FieldType.text, "Warning time span", "The maximum duration for instances to remain suspended before a warning alert is issued. Format (days.hours:minutes:seconds e.g. 7.12:30:59)", notUseGlobalThresholdsAttr, new MessageRequired() { Required = "Warning Time Span is required" }));
            schema.Add(new SchemaInputAttrMsgs("ErrorTimeSpan", FieldType.text, "Error time span", "The maximum duration for instances to remain suspended before an error alert is issued. (days.hours:minutes:seconds e.g. 7.12:30:59)", notUseGlobalThresholdsAttr, new MessageRequired() { Required = "Error Time Span is required" }));
            // Description is optional and always visible, whichever mode applies.
            schema.Add(new SchemaInput("Description", FieldType.text, "Description", "User-friendly description for the Resource"));

            // The per-service list uses the same show attribute as UseGlobalThresholds. A new
            // service entry starts as a Receive port with an empty name, warning 5 and error 10
            // instances, warning after 8 hours and error after 1 day, since TimeSpan(1,0,0,0) is
            // one day.
            var specificServicesSet = new SchemaRepeatAttr("SpecificServicesThreshold", "Service specific suspended instances threshold", string.Empty, RepeatSpecificSuspendedInstancesByServiceThresholdSchema(), new SpecificSuspendedInstancesByServiceThreshold() { PortName = string.Empty, PortType = SuspendedInstansesPortType.Receive, ErrorThreshold = 10, WarningThreshold = 5, WarningTimeSpan = new TimeSpan(0, 8, 0, 0), ErrorTimeSpan = new TimeSpan(1, 0, 0, 0) }, useGlobalThresholdsAttr);

            schema.Add(specificServicesSet);

            var containers = new SchemaContainers(ContainerType.accordion);

            // The title reads the entry's ApplicationName through $index in
            // SuspendedInstancesThreshold.SpecificSuspendedInstancesThreshold, the key built by
            // GetInstancesThresholdTab for the suspended state.
            containers.AddSchemaInContainer("accordionsSpecificSuspendedInstancesThreshold", "Suspended instances threshold: {{$AutoField.this.SuspendedInstancesThreshold.SpecificSuspendedInstancesThreshold[$index].ApplicationName}}", schema);

            var thresholdsSchema = new List<ISchema>()
            {
                containers
            };

            return thresholdsSchema;
        }


        /// <summary>
        /// Layout of one service entry inside an application entry. PortType and PortName are shown
        /// and required only while SuspendedInstancesByService is checked, and the counts and time
        /// spans below are always required.
        /// </summary>
        private static List<ISchema> RepeatSpecificSuspendedInstancesByServiceThresholdSchema()
        {

            var schema = new List<ISchema>();

            var suspendedInstancesByServiceAttr = new AttrShowRequiredOnCheckbox(string.Empty) { NgShow = "$AutoField.this.SuspendedInstancesByService", NgRequired = "$AutoField.this.SuspendedInstancesByService" };

            // In the option expression, key*1 turns the key into a number, so PortType is stored
            // as a number rather than a string such as '0'.
            schema.Add(new SchemaSelect("PortType", "Instance type", "Type of the specific port", "(key*1) as value for (key,value) in $AutoField.values.PortType") { attr = suspendedInstancesByServiceAttr });
            schema.Add(new SchemaInputAttrMsgs("PortName", FieldType.text, "Instance Name", "The name of the specific instance", suspendedInstancesByServiceAttr, new MessageRequired() { Required = "Instance Name is required" }));
            schema.Add(new SchemaInputAttrMsgs("WarningThreshold", FieldType.number, $"Warning count", $"If the number of suspended instances exceeds the specified limit, a warning alert will be triggered.", new AttributeRequiredMaxMin() { Min = 0, Max = int.MaxValue, Required = true }, new MessageRequired() { Required = "Warning count is required" }));
            schema.Add(new SchemaInputAttrMsgs("ErrorThreshold", FieldType.number, $"Error count", $"If the number of suspended instances exceeds the specified limit, an error alert will be triggered.", new AttributeRequiredMaxMin() { Min = 0, Max = int.MaxValue, Required = true }, new MessageRequired() { Required = "Error count is required" }));
            schema.Add(new SchemaInputAttrMsgs("WarningTimeSpan", FieldType.text, $"Warning time span", $"The maximum duration for instances to remain suspended before a warning alert is issued. Format (days.hours:minutes:seconds e.g. 7.12:30:59)", new AttributeRequired(){Required = true}, new MessageRequired() {Required = "Warning Time Span is required"}));
            schema.Add(new SchemaInputAttrMsgs("ErrorTimeSpan", FieldType.text, $"Error time span", $"The maximum duration for instances to remain suspended before an error alert is issued. (days.hours:minutes:seconds e.g. 7.12:30:59)", new AttributeRequired(){Required = true}, new MessageRequired() {Required = "Error Time Span is required"}));

            var containers = new SchemaContainers(ContainerType.accordion);

            // $parent.$index is the owning application entry and $index is the service. The second
            // service of the first application reads
            // SpecificSuspendedInstancesThreshold[0].SpecificServicesThreshold[1].PortName.
            containers.AddSchemaInContainer("accordionsSpecificServicesThreshold", $"Suspended instances threshold: {{$AutoField.this.SuspendedInstancesThreshold.SpecificSuspendedInstancesThreshold[$parent.$index].SpecificServicesThreshold[$index].PortName}}", schema);

            var thresholdsSchema = new List<ISchema>()
            {
                containers
            };

            return thresholdsSchema;
        }

        /// <summary>
        /// Per-application entry for the non-suspended states: a required application name, counts
        /// in 0..int.MaxValue, required time spans and an optional description. instanceName fills
        /// the help texts and chooses the accordion title. The accordion id is the same string for
        /// every state.
        /// </summary>
        private static List<ISchema> RepeatSpecificInstancesThresholdSchema(string instanceName)
        {

            var schema = new List<ISchema>()
            {
                new SchemaInputAttrMsgs("ApplicationName", FieldType.text, "Application name", "The name of the specific application", new AttributeRequired(){Required = true}, new MessageRequired() {Required = "Application name is required"}),
                new SchemaInputAttrMsgs("WarningThreshold", FieldType.number, "Warning count", $"The number of {instanceName} required to trigger Warning alert", new AttributeRequiredMaxMin() { Min = 0, Max = int.MaxValue, Required = true }, new MessageRequired() { Required = "Warning Threshold" }),
                new SchemaInputAttrMsgs("ErrorThreshold", FieldType.number, "Error count", $"The number of {instanceName} required to trigger Error alert", new AttributeRequiredMaxMin() { Min = 0, Max = int.MaxValue, Required = true }, new MessageRequired() { Required = "Error Threshold" }),
                new SchemaInputAttrMsgs("WarningTimeSpan", FieldType.text, "Warning time span", $"The maximum duration for instances to remain suspended before a warning alert is issued. Format (days.hours:minutes:seconds e.g. 7.12:30:59)", new AttributeRequired(){Required = true}, new MessageRequired() {Required = "Warning Time Span is required"}),
                new SchemaInputAttrMsgs("ErrorTimeSpan", FieldType.text, "Error time span", $"The maximum duration for instances to remain suspended before an error alert is issued. (days.hours:minutes:seconds e.g. 7.12:30:59)", new AttributeRequired(){Required = true}, new MessageRequired() {Required = "Error Time Span is required"}),
                new SchemaInput("Description", FieldType.text, "Description", "User-friendly description for resource")
            };

            var containers = new SchemaContainers(ContainerType.accordion);

            // If instanceName matches none of the five constants that
            // GetSpecificInstancesApplicationName checks, the title is the empty string.
            containers.AddSchemaInContainer("accordionsSpecificActiveInstancesThreshold", GetSpecificInstancesApplicationName(instanceName), schema);

            var thresholdsSchema = new List<ISchema>()
            {
                containers
            };

            return thresholdsSchema;
        }

        /// <summary>
        /// Maps an Instances constant to a title template that reads ApplicationName from that
        /// state's Specific...InstancesThreshold list. Suspended is not listed, because its entries
        /// get their title in RepeatSpecificSuspendedInstancesThresholdSchema. Any name that does
        /// not match yields string.Empty.
        /// </summary>
        private static string GetSpecificInstancesApplicationName(string instanceName)
        {
            if (Strings.Compare(Instances.Active, instanceName, true))
                return "Active instances threshold: {{$AutoField.this.ActiveInstancesThreshold.SpecificActiveInstancesThreshold[$index].ApplicationName}}";

            if (Strings.Compare(Instances.Scheduled, instanceName, true))
                return "Scheduled instances threshold: {{$AutoField.this.ScheduledInstancesThreshold.SpecificScheduledInstancesThreshold[$index].ApplicationName}}";

            if (Strings.Compare(Instances.ReadyToRun, instanceName, true))
                return "ReadyToRun instances threshold: {{$AutoField.this.ReadyToRunInstancesThreshold.SpecificReadyToRunInstancesThreshold[$index].ApplicationName}}";

            if (Strings.Compare(Instances.Dehydrated, instanceName, true))
                return "Dehydrated instances threshold: {{$AutoField.this.DehydratedInstancesThreshold.SpecificDehydratedInstancesThreshold[$index].ApplicationName}}";

            if (Strings.Compare(Instances.Retrying, instanceName, true))
                return "Retrying instances threshold: {{$AutoField.this.RetryingInstancesThreshold.SpecificRetryingInstancesThreshold[$index].ApplicationName}}";

            return string.Empty;
        }

        /// <summary>
        /// Appends a per-application repeat to the common fields, and instanceProperty alone
        /// decides which. 'SuspendedInstancesThreshold' gets the service-aware layout with its own
        /// defaults, and every other value gets the generic layout with time spans from
        /// SetSpecificTimeSpan. In both branches new entries start at warning 5 and error 10 with
        /// an empty name and description.
        /// </summary>
        private static List<ISchema> GetInstancesThresholdTab(string instanceProperty, string instanceName, string specificInstances)
        {

            // The five common fields come first, and the repeat is appended after them in both
            // branches.
            var schemaList = GetSchemaInputAttrMsgsForInstances(instanceProperty, instanceName);

            // Set the default WarningTimeSpan and ErrorTimeSpan per resource type
            SetSpecificTimeSpan(instanceProperty, out TimeSpan warningTimeSpan, out TimeSpan errorTimeSpan);

            // SpecificSuspedInstancesThreshold requires specific Service Names
            if (!Strings.Compare(instanceProperty, "SuspendedInstancesThreshold", true))
            {
                // Generic branch. For ActiveInstancesThreshold new entries default to 8 hours for
                // the warning span and 1 day for the error span. For ScheduledInstancesThreshold
                // they get 23:59:59 and 2 days.
                var specificInstancesSet = new SchemaRepeat($"{instanceProperty}.{specificInstances}", $"Specific configurations", string.Empty, RepeatSpecificInstancesThresholdSchema(instanceName), new SpecificInstancesThreshold() { ApplicationName = string.Empty, ErrorThreshold = 10, WarningThreshold = 5, Description = string.Empty, WarningTimeSpan = warningTimeSpan, ErrorTimeSpan = errorTimeSpan });
                schemaList.Add(specificInstancesSet);
                return schemaList;
            }

            // The suspended branch does not use the warningTimeSpan and errorTimeSpan from
            // SetSpecificTimeSpan and sets its own. TimeSpan(0,8,0,0) is 8 hours and
            // TimeSpan(2,0,0,0) is 2 days. New entries start with no service entries and with
            // UseGlobalThresholds off.
            var specificInstanceThresholdSet = new SchemaRepeat($"{instanceProperty}.{specificInstances}", $"Specific configurations", string.Empty, RepeatSpecificSuspendedInstancesThresholdSchema(), new SpecificSuspendedInstancesThreshold() { ApplicationName = string.Empty, ErrorThreshold = 10, WarningThreshold = 5, Description = string.Empty, WarningTimeSpan = new TimeSpan(0, 8, 0, 0), ErrorTimeSpan = new TimeSpan(2, 0, 0, 0), SpecificServicesThreshold = new List<SpecificSuspendedInstancesByServiceThreshold>(), UseGlobalThresholds = false });

            schemaList.Add(specificInstanceThresholdSet);

            return schemaList;
        }

        /// <summary>
        /// Both out parameters are assigned before the check, as C# requires on every path. The
        /// general pair is 8 hours and 1 day, and only ScheduledInstancesThreshold replaces it.
        /// </summary>
        private static void SetSpecificTimeSpan(string instanceProperty, out TimeSpan warningTimeSpan, out TimeSpan errorTimeSpan)
        {
            // Set the default WarningTimeSpan and ErrorTimeSpan per resource type
            warningTimeSpan = new TimeSpan(0, 8, 0, 0);
            errorTimeSpan = new TimeSpan(1, 0, 0, 0);

            if (Strings.Compare(instanceProperty, "ScheduledInstancesThreshold", true))
            {
                // TimeSpan(0,23,59,59) is one second short of a day. TimeSpan(2,0,0,0) on the next
                // line is two days.
                warningTimeSpan = new TimeSpan(0, 23, 59, 59);
                errorTimeSpan = new TimeSpan(2, 0, 0, 0);
            }
        }
    }
}
