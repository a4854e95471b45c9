/*
 * Builds the JSON form definition for the monitoring agent's remote configuration page. It covers
 * four message brokers and a general settings tab. `GetSchema` is the only public entry point. It
 * asks one private builder per broker for a repeatable list of connection entries. Each builder
 * nests accordions, tabs and inner repeats down to single input fields, then the whole tree is
 * serialized with Newtonsoft.Json. Fields bind to model properties by the key strings passed in,
 * mostly produced with `nameof`. Show and required rules are Angular-style expressions evaluated
 * against each entry's data, and no state is shared between calls.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.MonitoringAgent.MessageQueue.ActiveMQ.Models.Settings;
using Gallerel.MonitoringAgent.AnypointMQ.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings;
using SpecificQueue = Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings.SpecificQueue;
using ServiceBusSpecificQueue = Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings.SpecificQueue;
using SpecificTopic = Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings.SpecificTopic;
namespace Gallerel.MonitoringAgent.MessageQueue.Helpers
{
    /// <summary>
    /// Every member is static and rebuilds its schema objects from scratch on each call, so calling
    /// `GetSchema` twice yields two independent, equal trees.
    /// </summary>
    public static class RemoteConfigJsonHelper
    {
        #region Custom Attributes
        /// <summary>
        /// Show if multiple select values match. Select is required.
        /// </summary>
        public class AttributeShowOnSelect : IAttribute
        {
            /// <summary>
            /// The `select` argument is a property path relative to the current item, such as
            /// `EvaluationType` or `Journal.EvaluationType`. The two values are inserted unquoted,
            /// so they are compared as numbers or identifiers, not as strings.
            /// </summary>
            public AttributeShowOnSelect(string select, string selectValue, string selectValue2)
            {
                // For example, `select` = `EvaluationType` with values `1` and `3` gives
                // `$data.EvaluationType == 1 || $data.EvaluationType == 3`. The field then shows
                // while either value is selected. The `$` before the first literal is not a
                // placeholder, because the first string has no braces to interpolate.
                ngShow = $"$data." + select + " == " + selectValue + " || $data." + select + " == " + selectValue2;
                // Required is set to true for every instance with no way to turn it off. The field
                // is therefore mandatory whenever it is visible under the `ngShow` expression.
                Required = true;
            }

            /// <summary>
            /// Holds the visibility expression built in the constructor. The property name is
            /// lower-camel, so it presumably serializes under that exact key for the page to read.
            /// </summary>
            public string ngShow { get; set; }
            /// <summary>
            /// Set to true by the constructor and never changed by this class.
            /// </summary>
            public bool Required { get; set; }
        }
        #endregion

        #region ActiveMQ
        /// <summary>
        /// Returns the repeat that lists every ActiveMQ connection. It is keyed `ActiveMQs`, the
        /// root name used by the header templates in the nested ActiveMQ builders.
        /// </summary>
        private static ISchema GetActiveMQConnections()
        {
            // Starting values for an ActiveMQ entry. Thresholds are 100 messages for a warning and
            // 500 for an error. Message age limits are one day for a warning and two days for an
            // error, since `new TimeSpan(1, 0, 0, 0)` is 1 day and `(2, 0, 0, 0)` is 2 days. The
            // connection string points at the local loopback address on port 61616.
            var item = new ActiveMQOption
            {
                Name = string.Empty,
                Description = string.Empty,
                User = string.Empty,
                Password = string.Empty,
                ConnectionString = "tcp://127.0.0.1:61616",
                WarningTimeSpan = new TimeSpan(1, 0, 0, 0),
                ErrorTimeSpan = new TimeSpan(2, 0, 0, 0),
                ExcludedQueues = [],
                SpecificQueues = [],
                ExcludeFilters = [],
                Enabled = true,
                ErrorLimit = 500,
                WarningLimit = 100
            };

            // The per-entry field layout comes from `RepeatActiveMQsSchema`, and `item` carries
            // the starting values. The key `ActiveMQs` must match the `$AutoField.this.ActiveMQs`
            // paths in the nested templates, or the headers and tab labels would read an empty
            // path.
            ISchema schema = new SchemaRepeat("ActiveMQs", "ActiveMQ Configurations", "List of connections to ActiveMQ brokers to include in monitoring.", RepeatActiveMQsSchema(), item);
            item.Enabled = true;

            return schema;
        }

        /// <summary>
        /// Wraps each ActiveMQ entry in an accordion section whose body is a tab strip with Basic,
        /// Thresholds and Authentication tabs.
        /// </summary>
        private static List<ISchema> RepeatActiveMQsSchema()
        {
            List<ISchema> Schema = [];

            // Outer container, so each configured connection renders as one collapsible accordion
            // section.
            SchemaContainers schemaTabs = new(ContainerType.accordion);
            // Inner tab strip placed inside the accordion section; the three calls below fill it
            // in display order.
            SchemaContainers schemaTabspups = new(ContainerType.tab);
            // The first argument of `AddSchemaInContainer` is the container id and the second is
            // the HTML label shown on the tab.
            schemaTabspups.AddSchemaInContainer("tabActiveMQConnection", "<span><i class=\"far fa-fw fa-gear\" title=\"Basic settings\"></i></span> Basic", GetActiveMQConfiguration());
            // Despite its id, this tab holds the count and age thresholds together with the
            // per-queue overrides and exclusion filters.
            schemaTabspups.AddSchemaInContainer("tabActiveMQQueues", "<span><i class=\"far fa-fw fa-sliders-h\" title=\"Thresholds\"></i></span> Thresholds", GetActiveMQThresholdsTab());
            // The Angular expression appends `(*)` to the tab label while `UseAuthentication` is
            // checked. `$index` is the position of the current ActiveMQ entry in the repeat.
            schemaTabspups.AddSchemaInContainer("tabActiveMQAuthentication", "<span><i class=\"far fa-fw fa-user-secret\" title=\"Authentication settings\"></i></span>" + " Authentication {{$AutoField.this.ActiveMQs[$index].UseAuthentication?'(*)':''}}", GetAuthenticationTab());

            // The tab strip is wrapped in a list because `AddSchemaInContainer` takes a list of
            // schemas as the section body.
            List<ISchema> tabs =
                [
                    schemaTabspups
                ];

            // The section header shows a red ban icon while the entry is disabled, then the
            // configuration name. A filter icon appears when the entry's `ExcludeFilters` list is
            // not empty.
            schemaTabs.AddSchemaInContainer("accordionServer", "<span ng-show=\"!$AutoField.this.ActiveMQs[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span>" + " Configuration: {{$AutoField.this.ActiveMQs[$index].Name}} <span ng-show=\"$AutoField.this.ActiveMQs[$index].ExcludeFilters.length > 0\"><i class=\"far fa-fw fa-filter text-warning\" title=\"Exclusion filter is applied\"></i></span>", tabs);

            // Only the accordion is returned; the tab strip reaches the page through the section
            // added to it above.
            Schema =
            [
                schemaTabs
            ];

            return Schema;
        }

        /// <summary>
        /// Authentication tab for ActiveMQ: a `UseAuthentication` checkbox followed by user name
        /// and password inputs.
        /// </summary>
        private static List<ISchema> GetAuthenticationTab()
        {
            // Both credential inputs are tied to `UseAuthentication` through
            // `AttrShowRequiredOnCheckbox`, so their display and required state follow that one
            // checkbox. The password uses the password field type rather than plain text.
            return new List<ISchema>
            {
                new SchemaCheckbox(nameof(ActiveMQOption.UseAuthentication), "Use Authentication", "When checked, the connection will be authenticated with the specified credentials."),
                new SchemaInputAttrMsgs(nameof(ActiveMQOption.User), FieldType.text, "User Name", "The name of the user account with proper access rights.", new AttrShowRequiredOnCheckbox(nameof(ActiveMQOption.UseAuthentication)), new MessageRequired { Required = "User name is mandatory." }),
                new SchemaInputAttrMsgs(nameof(ActiveMQOption.Password), FieldType.password, "Password", "The password for the user.", new AttrShowRequiredOnCheckbox(nameof(ActiveMQOption.UseAuthentication)), new MessageRequired { Required = "Password is mandatory." })
            };
        }

        /// <summary>
        /// Builds the ActiveMQ Thresholds tab. It holds the connection-wide count and age limits,
        /// then a repeat of per-queue overrides and a repeat of exclusion filters.
        /// </summary>
        private static List<ISchema> GetActiveMQThresholdsTab()
        {
            // The select's option expression multiplies each key by 1. JSON object keys are
            // strings, so this turns them into numbers and lets the numeric comparisons in the
            // show rules match.
            List<ISchema> schemaActiveMQThresholdsTab =
            [
                new SchemaSelect(nameof(ActiveMQOption.EvaluationType), "Count Evaluation Type", "The type of evaluation to use based on the queue depth.", "(key*1) as value for (key,value) in $AutoField.values.SimpleEvaluationType")
            ];

            // Shown and required only while `EvaluationType` equals 1. The accepted range is 0 to
            // `int.MaxValue` (2147483647).
            schemaActiveMQThresholdsTab.Add(new SchemaInputAttrMsgs(nameof(ActiveMQOption.WarningLimit), FieldType.number, "Warning Count", "The number of messages above which a warning alert is triggered.", new AttrShowRequiredMaxMinOnSelect(nameof(ActiveMQOption.EvaluationType), 1.ToString()) { Min = 0, Max = int.MaxValue }, new MessageRequired { Required = "Warning count is mandatory." }));
            // Uses the same show rule and range as the warning count, so both counts appear and
            // disappear together.
            schemaActiveMQThresholdsTab.Add(new SchemaInputAttrMsgs(nameof(ActiveMQOption.ErrorLimit), FieldType.number, "Error Count", "The number of messages above which an error alert is triggered.", new AttrShowRequiredMaxMinOnSelect(nameof(ActiveMQOption.EvaluationType), 1.ToString()) { Min = 0, Max = int.MaxValue }, new MessageRequired { Required = "Error count is mandatory." }));
            // The age limits are text inputs with no show rule, so they are always visible and
            // always required whatever evaluation type is chosen.
            schemaActiveMQThresholdsTab.Add(new SchemaInputAttrMsgs(nameof(ActiveMQOption.WarningTimeSpan), FieldType.text, "Warning TimeSpan", "The maximum age of the first message on the queue to trigger a warning alert.", new AttributeRequired { Required = true }, new MessageRequired { Required = "Warning TimeSpan is mandatory." }));
            schemaActiveMQThresholdsTab.Add(new SchemaInputAttrMsgs(nameof(ActiveMQOption.ErrorTimeSpan), FieldType.text, "Error TimeSpan", "The maximum age of the first message on the queue to trigger an error alert.", new AttributeRequired { Required = true }, new MessageRequired { Required = "Error TimeSpan is mandatory." }));

            // Starting values for a new per-queue override. Both limits and both ages are zero,
            // with `EvaluationType.Size`. `SpecificQueue` here is the alias for the base settings
            // type, not the Service Bus one.
            var addSchema = new SpecificQueue
            {
                Name = string.Empty,
                WarningLimit = 0,
                ErrorLimit = 0,
                WarningTimeSpan = TimeSpan.Zero,
                ErrorTimeSpan = TimeSpan.Zero,
                EvaluationType = EvaluationType.Size
            };
            // The key `SpecificQueues` is a string literal rather than a `nameof`. It has to match
            // both the model property and the `SpecificQueues[$index]` path in the header template
            // built by `RepeatSpecificQueueSettingsSchema`.
            var specificQueues = new SchemaRepeat("SpecificQueues", "Specific Queue Settings", "Settings for specific queues.", RepeatSpecificQueueSettingsSchema(), addSchema);

            schemaActiveMQThresholdsTab.Add(specificQueues);
            // Each exclusion entry is an `ExcludeFilter` with an empty `Filter`. The description
            // says each filter is a regular expression matched against queue names.
            schemaActiveMQThresholdsTab.Add(new SchemaRepeat("ExcludeFilters", "Queue Exclusion Filters", "List of regular expressions to exclude matching queues from monitoring.", RepeatActiveMQExcludeFilterSchema(), new ExcludeFilter { Filter = string.Empty }));
            return schemaActiveMQThresholdsTab;
        }

        /// <summary>
        /// Field layout for one ActiveMQ per-queue override. It is wrapped in its own accordion so
        /// every override collapses under a header that shows its queue name.
        /// </summary>
        private static List<ISchema> RepeatSpecificQueueSettingsSchema()
        {
            SchemaContainers schema = new(ContainerType.accordion);

            // The queue name is required and must match the real queue exactly, as the help text
            // warns.
            List<ISchema> schemaRepeat = new()
            {
                new SchemaInputAttrMsgs(nameof(SpecificQueue.Name), FieldType.text,
                    "Queue Name",
                    "The exact name of the queue. If the queue name changes, update this configuration accordingly.",
                    new AttributeRequired { Required = true }, new MessageRequired { Required = "ActiveMQ queue name is mandatory." }),
                new SchemaInput(nameof(SpecificQueue.Description), FieldType.textarea, "Description", "A user-friendly short description for this specific queue configuration."),
                new SchemaSelect(nameof(SpecificQueue.EvaluationType), "Count Evaluation Type", "The type of evaluation to use.", "(key*1) as value for (key,value) in $AutoField.values.SimpleEvaluationType")
            };

            // Same show rule as the connection-wide count: visible and required only while this
            // override's own `EvaluationType` is 1. `$data` refers to the override, not to the
            // parent connection.
            schemaRepeat.Add(new SchemaInputAttrMsgs(nameof(SpecificQueue.WarningLimit), FieldType.number, "Warning Count", "The number of messages above which a warning alert is triggered.", new AttrShowRequiredMaxMinOnSelect(nameof(SpecificQueue.EvaluationType), 1.ToString()) { Min = 0, Max = int.MaxValue }, new MessageRequired { Required = "Warning count is mandatory." }));
            schemaRepeat.Add(new SchemaInputAttrMsgs(nameof(SpecificQueue.ErrorLimit), FieldType.number, "Error Count", "The number of messages above which an error alert is triggered.", new AttrShowRequiredMaxMinOnSelect(nameof(SpecificQueue.EvaluationType), 1.ToString()) { Min = 0, Max = int.MaxValue }, new MessageRequired { Required = "Error count is mandatory." }));
            // The help text documents the TimeSpan text format. For example, `7.12:30:59` reads as
            // 7 days, 12 hours, 30 minutes and 59 seconds.
            schemaRepeat.Add(new SchemaInputAttrMsgs(nameof(SpecificQueue.WarningTimeSpan), FieldType.text,
                "Warning TimeSpan",
                "The maximum allowed timespan for the first message on the queue (format: days.hours:minutes:seconds, e.g., 7.12:30:59).",
                new AttributeRequired { Required = true }, new MessageRequired { Required = "Warning TimeSpan is mandatory." }));
            schemaRepeat.Add(new SchemaInputAttrMsgs(nameof(SpecificQueue.ErrorTimeSpan), FieldType.text,
                "Error TimeSpan",
                "The maximum allowed timespan for the first message on the queue (format: days.hours:minutes:seconds, e.g., 7.12:30:59).",
                new AttributeRequired { Required = true }, new MessageRequired { Required = "Error TimeSpan is mandatory." }));

            // In an interpolated string, `{{{{` emits `{{`, so the header becomes the Angular
            // binding `{{$AutoField.this.ActiveMQs[$parent.$index].SpecificQueues[$index].Name}}`.
            // `$parent.$index` selects the enclosing ActiveMQ entry and `$index` selects this
            // override.
            schema.AddSchemaInContainer("accordionSpecificActiveMQQueues", $"Queue: {{{{$AutoField.this.ActiveMQs[$parent.$index].SpecificQueues[$index].Name}}}}", schemaRepeat);

            return
            [
                schema
            ];
        }

        /// <summary>
        /// Field layout for one ActiveMQ exclusion filter. It has a single required text input for
        /// the expression.
        /// </summary>
        private static List<ISchema> RepeatActiveMQExcludeFilterSchema()
        {
            SchemaContainers schema = new(ContainerType.accordion);

            List<ISchema> schemaRepeat =
            [
                new SchemaInputAttrMsgs(nameof(ExcludeFilter.Filter), FieldType.text,
                    "Filter Expression",
                    "The regular expression to use to exclude matching queue names.",
                    new AttributeRequired { Required = true }, new MessageRequired { Required = "Regular expression filter is mandatory." })
            ];

            // The header shows the filter text, reached through the parent connection's index and
            // this filter's index in `ExcludeFilters`.
            schema.AddSchemaInContainer("accordionActiveMQExclusions", $"Filter: {{{{$AutoField.this.ActiveMQs[$parent.$index].ExcludeFilters[$index].Filter}}}}", schemaRepeat);


            return new List<ISchema>
            {
                schema
            };
        }

        /// <summary>
        /// Basic tab for ActiveMQ: the enabled checkbox, the name, the description and the
        /// connection string.
        /// </summary>
        private static List<ISchema> GetActiveMQConfiguration()
        {
            // Name and connection string are required. `Enabled` and `Description` are plain
            // inputs with no validation attributes.
            return new List<ISchema>
            {
                new SchemaInput(nameof(ActiveMQOption.Enabled), FieldType.checkbox, "Enable ActiveMQ Monitoring", "When checked, ActiveMQ broker monitoring is enabled."),
                new SchemaInputAttrMsgs(nameof(ActiveMQOption.Name), FieldType.text,
                    "Configuration Name",
                    "A user-friendly name for this ActiveMQ connection. This is also the application name for monitored resources from this configuration.",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Configuration name for ActiveMQ is mandatory." }),
                new SchemaInput(nameof(ActiveMQOption.Description), FieldType.textarea,
                    "Description",
                    "A user-friendly short description for this configuration."),
                new SchemaInputAttrMsgs(nameof(ActiveMQOption.ConnectionString), FieldType.text,
                    "Connection String",
                    "The connection string used to connect to the ActiveMQ broker.",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "ActiveMQ connection string is mandatory." })
            };
        }
        #endregion

        #region AnypointMQ

        /// <summary>
        /// Returns the repeat that lists every AnypointMQ connection, keyed `AnypointMQs` to match
        /// the header paths in the AnypointMQ builders.
        /// </summary>
        private static ISchema GetAnypointMQConnections()
        {
            // Starting values for an AnypointMQ entry. The warning age is one day, the error age
            // two days, username and password are empty, and both connected-apps authentication
            // and the EU panel are off. No count limits are set here.
            var item = new AnypointMQConfiguration
            {
                Name = string.Empty,
                Description = string.Empty,
                Username = string.Empty,
                Password = string.Empty,
                WarningTimeSpan = new TimeSpan(1, 0, 0, 0),
                ErrorTimeSpan = new TimeSpan(2, 0, 0, 0),
                ExcludedQueues = [],
                SpecificQueues = [],
                ExcludeFilters = [],
                UseConnectedAppsAuth = false,
                IsEuPanel = false,
            };

            // The per-entry layout comes from `RepeatAnypointMQsSchema`, and the key must stay in
            // sync with the `$AutoField.this.AnypointMQs` template paths.
            ISchema schema = new SchemaRepeat("AnypointMQs", "AnypointMQ configurations", "The list of connections with AnypointMQ Brokers to include in the Monitoring", RepeatAnypointMQsSchema(), item);
            item.Enabled = true;

            return schema;
        }

        /// <summary>
        /// Wraps each AnypointMQ entry in an accordion section holding Basic, Thresholds and
        /// Authentication tabs. It follows the ActiveMQ layout.
        /// </summary>
        private static List<ISchema> RepeatAnypointMQsSchema()
        {
            List<ISchema> schemaTabs = [];

            SchemaContainers schemaAccordion = new(ContainerType.accordion);
            SchemaContainers schemaTabstabs = new(ContainerType.tab);
            // The Basic tab carries the organization, environment and region identifiers along
            // with the name and description.
            schemaTabstabs.AddSchemaInContainer("tabAnypointMQConnection", "<span><i class=\"far fa-fw fa-gear\" title=\"Basic settings\"></i></span> Basic", GetAnypointMQConfiguration());
            schemaTabstabs.AddSchemaInContainer("tabAnypointMQQueues", "<span><i class=\"far fa-fw fa-sliders-h\" title=\"Thresholds\"></i></span> Thresholds", GetAnypointMQThresholdsTab());
            // The label's Angular expression reads `UseAuthentication` on the AnypointMQ entry,
            // not `UseConnectedAppsAuth`, which is the checkbox this tab contains.
            schemaTabstabs.AddSchemaInContainer("tabAnypointMQAuthentication", "<span><i class=\"far fa-fw fa-user-secret\" title=\"Authentication settings\"></i></span> " + " Authentication {{$AutoField.this.AnypointMQs[$index].UseAuthentication?'(*)':''}}", GetAnypointMQAuthenticationTab());

            schemaTabs.Add(schemaTabstabs);

            // Unlike the ActiveMQ and MSMQ headers, this one has no exclusion-filter icon. It
            // shows only the disabled marker and the name.
            schemaAccordion.AddSchemaInContainer("accordionServer", "<span ng-show=\"!$AutoField.this.AnypointMQs[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span>" + " Configuration: {{$AutoField.this.AnypointMQs[$index].Name}}", schemaTabs);

            return
            [
                schemaAccordion
            ];
        }

        /// <summary>
        /// Authentication tab. The `UseConnectedAppsAuth` checkbox switches between two pairs of
        /// inputs that both bind to the same `Username` and `Password` properties.
        /// </summary>
        private static List<ISchema> GetAnypointMQAuthenticationTab()
        {
            // The Client ID and Client Secret inputs use `AttributeShowRequiredOnCheckbox` with
            // `false`. The Username and Password inputs use `AttributeHideOnCheckbox` on the same
            // checkbox. Whichever pair is on screen, the values typed there land in `Username` and
            // `Password`, so switching modes keeps the previous value in those properties.
            return new List<ISchema>
            {
                new SchemaCheckbox(nameof(AnypointMQConfiguration.UseConnectedAppsAuth), "Use Connected Apps", "Enable \'Client credentials\' for authentication and authorization"),
                new SchemaInputAttrMsgs(nameof(AnypointMQConfiguration.Username), FieldType.text, "Client ID", "Provide the client ID for Anypoint Platform",new AttributeShowRequiredOnCheckbox(nameof(AnypointMQConfiguration.UseConnectedAppsAuth), false), new MessageRequired { Required = "Client ID is mandatory." }),
                new SchemaInputAttrMsgs(nameof(AnypointMQConfiguration.Password), FieldType.password, "Client Secret", "Provide the client secret for Anypoint Platform",new AttributeShowRequiredOnCheckbox(nameof(AnypointMQConfiguration.UseConnectedAppsAuth), false), new MessageRequired { Required = "Client Secret is mandatory." }),
                new SchemaInputAttrMsgs(nameof(AnypointMQConfiguration.Username), FieldType.text, "Username", "Provide the username with proper access rights to the Cloudhub AnypointMQ APIs", new AttributeHideOnCheckbox(nameof(AnypointMQConfiguration.UseConnectedAppsAuth)), new MessageRequired { Required = "Username is mandatory." }),
                new SchemaInputAttrMsgs(nameof(AnypointMQConfiguration.Password), FieldType.password, "Password", "Provide the password for the user", new AttributeHideOnCheckbox(nameof(AnypointMQConfiguration.UseConnectedAppsAuth)), new MessageRequired { Required = "Password is mandatory." })
            };
        }

        /// <summary>
        /// AnypointMQ Thresholds tab. There is no evaluation-type select, so both counts and both
        /// ages are always shown and always required.
        /// </summary>
        private static List<ISchema> GetAnypointMQThresholdsTab()
        {
            // `AttributeRequiredMaxMin` fixes the accepted range at 0 to `int.MaxValue` with no
            // show condition. The help text asks for values above zero, but the minimum allowed is
            // 0.
            List<ISchema> schemaAnypointMQThresholdsTab =
            [
                new SchemaInputAttrMsgs(nameof(AnypointMQConfiguration.WarningLimit), FieldType.number, "Warning Count", "Set the maximum number of allowed messages (>0) to trigger a Warning alert.",
                    new AttributeRequiredMaxMin { Required = true, Max = int.MaxValue, Min = 0 },
                    new MessageRequired { Required = "Warning Count is mandatory." }),
                new SchemaInputAttrMsgs(nameof(AnypointMQConfiguration.ErrorLimit), FieldType.number, "Error Count", "Set the maximum number of allowed messages (>0) to trigger an Error alert.",
                    new AttributeRequiredMaxMin { Required = true, Max = int.MaxValue, Min = 0 }
                    , new MessageRequired { Required = "Error Count is mandatory." }),
                new SchemaInputAttrMsgs(nameof(AnypointMQConfiguration.WarningTimeSpan), FieldType.text,
                    "Warning TimeSpan",
                    "Specify the age of the first message on the queue to trigger a Warning alert.",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Warning TimeSpan is mandatory." }),
                new SchemaInputAttrMsgs(nameof(AnypointMQConfiguration.ErrorTimeSpan), FieldType.text,
                    "Error TimeSpan",
                    "Specify the age of the first message on the queue to trigger an Error alert.",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Error TimeSpan is mandatory." })
            ];

            // Starting values for an AnypointMQ per-queue override. It uses the base
            // `SpecificQueue` type, and because no evaluation type is set, that property keeps its
            // type default.
            var addSchema = new SpecificQueue { Name = string.Empty, WarningLimit = 0, ErrorLimit = 0, WarningTimeSpan = TimeSpan.Zero, ErrorTimeSpan = TimeSpan.Zero };
            // The empty description leaves the repeat without help text. The layout comes from
            // `RepeatAnypointMQSpecificQueueSettingsSchema`.
            var specificQueues = new SchemaRepeat("SpecificQueues", "Specific Queue Settings", string.Empty, RepeatAnypointMQSpecificQueueSettingsSchema(), addSchema);

            schemaAnypointMQThresholdsTab.Add(specificQueues);
            // Each exclusion starts with an empty filter string. The key `ExcludeFilters` matches
            // the path in the exclusion header template.
            schemaAnypointMQThresholdsTab.Add(new SchemaRepeat("ExcludeFilters", "Queue Exclusions Filter", "Exclude queues matching specific RegEx patterns", RepeatAnypointMQExcludeFilterSchema(), new ExcludeFilter { Filter = string.Empty }));

            return schemaAnypointMQThresholdsTab;
        }

        /// <summary>
        /// Field layout for an AnypointMQ per-queue override: name, description and the two count
        /// limits. No age fields are shown, so the zero TimeSpans from the starting item are never
        /// edited here.
        /// </summary>
        private static List<ISchema> RepeatAnypointMQSpecificQueueSettingsSchema()
        {
            SchemaContainers schema = new(ContainerType.accordion);

            List<ISchema> schemaRepeat =
            [
                new SchemaInputAttrMsgs(nameof(SpecificQueue.Name), FieldType.text,
                    "Queue Name",
                    "Provide the exact name of the queue. If the queue name changes, update this configuration to match.",
                    new AttributeRequired { Required = true }, new MessageRequired { Required = "Queue Name is mandatory." }),
                new SchemaInput(nameof(SpecificQueue.Description), FieldType.textarea, "Description", "Provide a user-friendly short description for this configuration."),
                new SchemaInputAttrMsgs(nameof(SpecificQueue.WarningLimit), FieldType.number, "Warning Count", "Set the maximum number of allowed messages (>0) to trigger a Warning alert.",
                    new AttributeRequiredMaxMin { Required = true, Max = int.MaxValue, Min = 0 },
                    new MessageRequired { Required = "Warning Count is mandatory." }),
                new SchemaInputAttrMsgs(nameof(SpecificQueue.ErrorLimit), FieldType.number, "Error Count", "Set the maximum number of allowed messages (>0) to trigger an Error alert.",
                    new AttributeRequiredMaxMin { Required = true, Max = int.MaxValue, Min = 0 }
                    , new MessageRequired { Required = "Error Count is mandatory." })
            ];
            // This string is not interpolated, so single `{{` braces are written directly. The
            // output matches what the `{{{{` escapes produce in the interpolated headers.
            schema.AddSchemaInContainer("accordionSpecificAnypointMQQueues", "Queue: {{$AutoField.this.AnypointMQs[$parent.$index].SpecificQueues[$index].Name}}", schemaRepeat);

            return
            [
                schema
            ];
        }

        /// <summary>
        /// Field layout for one AnypointMQ exclusion filter, with a single required expression
        /// input.
        /// </summary>
        private static List<ISchema> RepeatAnypointMQExcludeFilterSchema()
        {
            SchemaContainers schema = new(ContainerType.accordion);

            List<ISchema> schemaRepeat =
            [
                new SchemaInputAttrMsgs(nameof(ExcludeFilter.Filter), FieldType.text, "Filter Expression", "Provide a RegEx filter to match queue names.", new AttributeRequired { Required = true }, new MessageRequired { Required = "Filter Expression is mandatory." })
            ];

            // The header reads the filter text through the parent AnypointMQ entry's index, then
            // this filter's index.
            schema.AddSchemaInContainer("accordionAnypointMQExclusions", $"Filter: {{{{$AutoField.this.AnypointMQs[$parent.$index].ExcludeFilters[$index].Filter}}}}", schemaRepeat);

            return
            [
                schema
            ];
        }

        /// <summary>
        /// Basic tab for AnypointMQ. Only `Enabled`, `IsEuPanel` and `Description` are optional;
        /// name, organization, environment, environment ID and region are all required.
        /// </summary>
        private static List<ISchema> GetAnypointMQConfiguration()
        {
            // The two checkboxes are plain `SchemaInput` fields of checkbox type, unlike the
            // `SchemaCheckbox` used on the authentication tab.
            return new List<ISchema>
            {
                new SchemaInput(nameof(AnypointMQConfiguration.Enabled), FieldType.checkbox, "Enable AnypointMQ Monitoring", "Enable monitoring for the AnypointMQ broker."),
                new SchemaInput(nameof(AnypointMQConfiguration.IsEuPanel), FieldType.checkbox, "Use EU Anypoint Platform Panel", "Enable monitoring for the EU Anypoint Platform."),
                new SchemaInputAttrMsgs(nameof(AnypointMQConfiguration.Name), FieldType.text,
                    "Configuration Name",
                    "Provide a user-friendly name for this configuration. This is also the application name for resources.",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Configuration Name is mandatory." }),
                new SchemaInput(nameof(AnypointMQConfiguration.Description), FieldType.textarea, "Description", "Provide a short description for this configuration."),
                new SchemaInputAttrMsgs(nameof(AnypointMQConfiguration.OrganizationId), FieldType.text,
                    "Organization ID",
                    "Provide the GUID for the Organization.",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Organization ID is mandatory." }),
                new SchemaInputAttrMsgs(nameof(AnypointMQConfiguration.Environment), FieldType.text,
                    "Environment",
                    "Provide the name of the Environment (e.g., Prod, Test, QA).",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Environment is mandatory." }),
                new SchemaInputAttrMsgs(nameof(AnypointMQConfiguration.EnvironmentId), FieldType.text,
                    "Environment ID",
                    "Provide the GUID for the Environment.",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Environment ID is mandatory." }),
                new SchemaInputAttrMsgs(nameof(AnypointMQConfiguration.RegionId), FieldType.text,
                    "Region ID",
                    "Provide the name of the Region.",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Region ID is mandatory." })
            };
        }
        #endregion

        #region MSMQ
        /// <summary>
        /// Returns the repeat that lists every MSMQ connection, keyed `MSMQs` to match the header
        /// paths in the MSMQ builders.
        /// </summary>
        private static ISchema GetMSMQConnections()
        {
            // Starting values for an MSMQ entry. The main queue uses `EvaluationType.Size` with
            // 100/500 count limits and one-day/two-day age limits. The journal gets its own
            // threshold object evaluated by quota at 70 and 90. Only private queues are listed by
            // default.
            var item = new MsmqOption
            {
                Name = string.Empty,
                Description = string.Empty,
                EvaluationType = EvaluationType.Size,
                WarningTimeSpan = new TimeSpan(1, 0, 0, 0),
                ErrorTimeSpan = new TimeSpan(2, 0, 0, 0),
                ExcludedQueues = [],
                SpecificQueues = [],
                ExcludeFilters = [],
                WarningLimit = 100,
                ErrorLimit = 500,
                Journal = new QueueThreshold
                {
                    EvaluationType = EvaluationType.Quota,
                    WarningQuota = 70,
                    ErrorQuota = 90
                },
                ConnectionString = string.Empty,
                ListPrivateQueues = true,
                ListPublicQueues = false,
                ListSystemQueues = false,
                Enabled = true
            };
            // Unlike the other brokers, nothing is changed on `item` after the repeat is built;
            // `Enabled` is already true in the initializer.
            ISchema schema = new SchemaRepeat("MSMQs", "MSMQ Configurations", "Microsoft Message Queuing Settings", RepeatMSMQsSchema(), item);

            return schema;
        }

        /// <summary>
        /// Wraps each MSMQ entry in an accordion section holding Basic, Advanced and Thresholds
        /// tabs.
        /// </summary>
        private static List<ISchema> RepeatMSMQsSchema()
        {
            List<ISchema> schemaTabs = [];

            SchemaContainers schemaAccordions = new(ContainerType.accordion);
            SchemaContainers schemaTabstabss = new(ContainerType.tab);
            // The Basic tab holds the enable flag, name, description and the host name stored in
            // `ConnectionString`.
            schemaTabstabss.AddSchemaInContainer("tabConnection", "<span><i class=\"far fa-fw fa-gear\" title=\"Basic settings\"></i></span> Basic", GetMSMQConnection());
            // The Advanced tab holds the three checkboxes that choose which queue categories the
            // server is asked to list.
            schemaTabstabss.AddSchemaInContainer("tabAdvanced", "<span><i class=\"far fa-fw fa-gears\" title=\"Advanced settings\"></i></span> Advanced", GetMSMQAdvancedTab());
            // The Thresholds tab itself contains a nested tab strip, so main-queue and journal
            // thresholds sit side by side.
            schemaTabstabss.AddSchemaInContainer("tabQueues", "<span><i class=\"far fa-fw fa-sliders-h\" title=\"Thresholds\"></i></span> Thresholds", GetMSMQThresholdsTab());

            schemaTabs.Add(schemaTabstabss);

            // Same header pattern as ActiveMQ: a ban icon when disabled, the name, and a filter
            // icon when `ExcludeFilters` is not empty.
            schemaAccordions.AddSchemaInContainer("MSMQsAccordion", "<span ng-show=\"!$AutoField.this.MSMQs[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span>" + " Configuration: {{$AutoField.this.MSMQs[$index].Name}}" + " <span ng-show=\"$AutoField.this.MSMQs[$index].ExcludeFilters.length > 0\"><i class=\"far fa-fw fa-filter text-warning\" title=\"Exclusion filter is applied\"></i></span>", schemaTabs);

            return
            [
                schemaAccordions
            ];
        }

        /// <summary>
        /// Basic tab for MSMQ. The `ConnectionString` property is labelled as a host name or IP and
        /// is required.
        /// </summary>
        private static List<ISchema> GetMSMQConnection()
        {
            return new List<ISchema>
            {
                new SchemaInput(nameof(MsmqOption.Enabled), FieldType.checkbox, "Enable MSMQ Monitoring", "Enable monitoring for the MSMQ queue manager"),
                new SchemaInputAttrMsgs(nameof(MsmqOption.Name), FieldType.text,
                    "Configuration Name",
                    "Provide a user-friendly name for this configuration, which is also the application name for resources",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Configuration name is mandatory." }),
                new SchemaInput(nameof(MsmqOption.Description), FieldType.textarea,
                    "Description",
                    "Provide a short description for this configuration"),
                new SchemaInputAttrMsgs(nameof(MsmqOption.ConnectionString), FieldType.text,
                    "Host Name or IP",
                    "Provide the host name or IP address of the MSMQ server",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Host name or IP address is mandatory." })
            };
        }

        /// <summary>
        /// Advanced tab for MSMQ: three optional checkboxes with no validation. The help text notes
        /// that public queues need a domain-joined Windows host.
        /// </summary>
        private static List<ISchema> GetMSMQAdvancedTab()
        {
            return new List<ISchema>
            {
                new SchemaInput(nameof(MsmqOption.ListPrivateQueues), FieldType.checkbox, "Retrieve Private Queues", "Retrieve all private queues from the server"),
                new SchemaInput(nameof(MsmqOption.ListPublicQueues), FieldType.checkbox, "Retrieve Public Queues", "Retrieve all public queues from the server. Note: This requires the agent to be installed on a domain-joined Windows environment"),
                new SchemaInput(nameof(MsmqOption.ListSystemQueues), FieldType.checkbox, "Retrieve System Queues", "Retrieve system queues from the server (e.g., Dead-letter, Transactional Dead-letter, and Journal)")
            };
        }

        /// <summary>
        /// Builds the MSMQ Thresholds tab in order: a nested tab strip for queue and journal
        /// limits, the two age fields, the per-queue repeat and the exclusion repeat.
        /// </summary>
        private static List<ISchema> GetMSMQThresholdsTab()
        {
            SchemaContainers schemaTabs = new(ContainerType.tab);
            // `GetMessageQueueThresholds` supplies the evaluation select and the count and
            // percentage fields for the queue itself.
            schemaTabs.AddSchemaInContainer("tabMessageQueue", "Message Queue Thresholds",
                GetMessageQueueThresholds());
            // `GetJournalThresholds` supplies the same kinds of fields, bound under the `Journal`
            // sub-object.
            schemaTabs.AddSchemaInContainer("tabJournalQueue", "Journal Thresholds",
                GetJournalThresholds());



            List<ISchema> schemaMsmqThresholds =
            [
                schemaTabs
            ];

            // The age limits sit outside the nested tabs and apply to the connection as a whole,
            // visible whatever evaluation type is chosen.
            schemaMsmqThresholds.Add(new SchemaInputAttrMsgs(nameof(MsmqOption.WarningTimeSpan), FieldType.text,
                "Warning TimeSpan",
                "The longest allowed timespan for the first message on the queue (days.hours:minutes:seconds e.g 7.12:30:59)",
                new AttributeRequired { Required = true }, new MessageRequired { Required = "Warning TimeSpan is mandatory." }));
            schemaMsmqThresholds.Add(new SchemaInputAttrMsgs(nameof(MsmqOption.ErrorTimeSpan), FieldType.text,
                "Error TimeSpan",
                "The longest allowed timespan for the first message on the queue (days.hours:minutes:seconds e.g 7.12:30:59)",
                new AttributeRequired { Required = true }, new MessageRequired { Required = "Error TimeSpan is mandatory." }));
            // Starting values for an MSMQ per-queue override. All main-queue limits and ages are
            // zero with `EvaluationType.Size`, and the journal repeats the connection defaults of
            // quota evaluation at 70 and 90.
            var item = new SpecificQueue
            {
                Name = string.Empty, WarningLimit = 0, ErrorLimit = 0, WarningQuota = 0, ErrorQuota = 0,
                WarningTimeSpan = TimeSpan.Zero, ErrorTimeSpan = TimeSpan.Zero, EvaluationType = EvaluationType.Size,
                Journal = new QueueThreshold { WarningQuota = 70, ErrorQuota = 90, EvaluationType = EvaluationType.Quota }
            };
            // The empty description leaves this repeat without help text. The field layout comes
            // from `RepeatSpecificMSMQQueueSettingsSchema`.
            var specificQueues = new SchemaRepeat("SpecificQueues", "Specific queue settings", string.Empty,
                RepeatSpecificMSMQQueueSettingsSchema(), item);


            schemaMsmqThresholds.Add(specificQueues);
            // Exclusions start empty. The key `ExcludeFilters` matches the path used in the MSMQ
            // filter header and the filter icon in the connection header.
            schemaMsmqThresholds.Add(new SchemaRepeat("ExcludeFilters", "Queue exclusions filter",
                "Whether the agent should exclude all queues that have a matching name with RegEx",
                RepeatMSMQExcludeFilterSchema(), new ExcludeFilter { Filter = string.Empty }));

            return schemaMsmqThresholds;
        }

        /// <summary>
        /// Field layout for one MSMQ exclusion filter, with one required expression input.
        /// </summary>
        private static List<ISchema> RepeatMSMQExcludeFilterSchema()
        {
            SchemaContainers schema = new(ContainerType.accordion);
            List<ISchema> schemaRepeat =
            [
                new SchemaInputAttrMsgs(nameof(ExcludeFilter.Filter), FieldType.text,
                    "Filter expression", "RegEx filter used to match queue names",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "RegEx filter is mandatory." })
            ];
            // The header binds to the filter text of this entry inside the parent MSMQ connection.
            schema.AddSchemaInContainer("accordionMSMQExclusions", $"Filter: {{{{$AutoField.this.MSMQs[$parent.$index].ExcludeFilters[$index].Filter}}}}", schemaRepeat);

            return
            [
                schema
            ];
        }

        /// <summary>
        /// Shared by the connection-level tab and the per-queue override. `nameof(MsmqOption.X)`
        /// yields only the bare name `X`, so the same keys bind to the like-named properties of
        /// whichever object the form is editing.
        /// </summary>
        private static List<ISchema> GetMessageQueueThresholds()
        {
            // This select lists the full `EvaluationType` set, whereas the journal select uses
            // `SimpleEvaluationTypePercent`.
            List<ISchema> schemaMsmqMessageQueueThresholds =
            [
                new SchemaSelect(nameof(MsmqOption.EvaluationType), "Count Evaluation Type",
                    "The type of evaluation to use",
                    "(key*1) as value for (key,value) in $AutoField.values.EvaluationType")
            ];
            // Counts use `AttributeShowOnSelect` with 1 and 3. They show while the selected type
            // is 1 or 3 and are required whenever shown. No min or max is set here.
            schemaMsmqMessageQueueThresholds.Add(new SchemaInputAttrMsgs(nameof(MsmqOption.WarningLimit), FieldType.number, "Warning Count", "The number of messages to go above on the queue to trigger a Warning alert", new AttributeShowOnSelect(nameof(MsmqOption.EvaluationType), 1.ToString(), 3.ToString()), new MessageRequired { Required = "Warning Count is mandatory." }));
            schemaMsmqMessageQueueThresholds.Add(new SchemaInputAttrMsgs(nameof(MsmqOption.ErrorLimit), FieldType.number, "Error Count", "The number of messages to go above on the queue to trigger an Error alert", new AttributeShowOnSelect(nameof(MsmqOption.EvaluationType), 1.ToString(), 3.ToString()), new MessageRequired { Required = "Error Count is mandatory." }));
            // The percentage fields use 2 and 3. Selecting 3 therefore shows all four limits,
            // while 1 shows only counts and 2 only percentages.
            schemaMsmqMessageQueueThresholds.Add(new SchemaInputAttrMsgs(nameof(MsmqOption.WarningQuota), FieldType.number, "Warning Limit %", "The percentage of messages to go above on the queue to trigger a Warning alert", new AttributeShowOnSelect(nameof(MsmqOption.EvaluationType), 2.ToString(), 3.ToString()), new MessageRequired { Required = "Warning Limit is mandatory." }));
            schemaMsmqMessageQueueThresholds.Add(new SchemaInputAttrMsgs(nameof(MsmqOption.ErrorQuota), FieldType.number, "Error Limit %", "The percentage of messages to go above on the queue to trigger an Error alert", new AttributeShowOnSelect(nameof(MsmqOption.EvaluationType), 2.ToString(), 3.ToString()), new MessageRequired { Required = "Error Limit is mandatory." }));

            return schemaMsmqMessageQueueThresholds;
        }

        /// <summary>
        /// Journal threshold fields, keyed with dotted paths such as `Journal.WarningLimit` so they
        /// bind inside the `Journal` object of the entry being edited.
        /// </summary>
        private static List<ISchema> GetJournalThresholds()
        {
            // The select key becomes `Journal.EvaluationType`, and its options come from the
            // `SimpleEvaluationTypePercent` list.
            List<ISchema> schemaMsmqJournalThresholds =
            [
                new SchemaSelect(nameof(MsmqOption.Journal) + "." + nameof(QueueThreshold.EvaluationType), "Count Evaluation Type", "The type of evaluation to use", "(key*1) as value for (key,value) in $AutoField.values.SimpleEvaluationTypePercent")
            ];
            // The show rule uses the same dotted path. It yields `$data.Journal.EvaluationType ==
            // 1 || $data.Journal.EvaluationType == 3`, so the journal fields follow the journal's
            // own select rather than the main queue's.
            schemaMsmqJournalThresholds.Add(new SchemaInputAttrMsgs(nameof(MsmqOption.Journal) + "." + nameof(QueueThreshold.WarningLimit), FieldType.number, "Warning Count", "The number of messages to go above on the queue to trigger a Warning alert", new AttributeShowOnSelect(nameof(MsmqOption.Journal) + "." + nameof(QueueThreshold.EvaluationType), 1.ToString(), 3.ToString()), new MessageRequired { Required = "Warning Count is mandatory." }));
            schemaMsmqJournalThresholds.Add(new SchemaInputAttrMsgs(nameof(MsmqOption.Journal) + "." + nameof(QueueThreshold.ErrorLimit), FieldType.number, "Error Count", "The number of messages to go above on the queue to trigger an Error alert", new AttributeShowOnSelect(nameof(MsmqOption.Journal) + "." + nameof(QueueThreshold.EvaluationType), 1.ToString(), 3.ToString()), new MessageRequired { Required = $"Error Count is mandatory." }));
            // Journal percentages follow the same 2-or-3 rule as the main-queue percentages.
            schemaMsmqJournalThresholds.Add(new SchemaInputAttrMsgs(nameof(MsmqOption.Journal) + "." + nameof(QueueThreshold.WarningQuota), FieldType.number, "Warning Limit %", "The percentage of messages to go above on the queue to trigger a Warning alert", new AttributeShowOnSelect(nameof(MsmqOption.Journal) + "." + nameof(QueueThreshold.EvaluationType), 2.ToString(), 3.ToString()), new MessageRequired { Required = "Warning Limit is mandatory." }));
            schemaMsmqJournalThresholds.Add(new SchemaInputAttrMsgs(nameof(MsmqOption.Journal) + "." + nameof(QueueThreshold.ErrorQuota), FieldType.number, "Error Limit %", "The percentage of messages to go above on the queue to trigger an Error alert", new AttributeShowOnSelect(nameof(MsmqOption.Journal) + "." + nameof(QueueThreshold.EvaluationType), 2.ToString(), 3.ToString()), new MessageRequired { Required = "Error Limit is mandatory." }));

            return schemaMsmqJournalThresholds;
        }

        /// <summary>
        /// Field layout for one MSMQ per-queue override. It reuses both threshold builders, so an
        /// override offers the same queue and journal limits as a connection plus its own name and
        /// ages.
        /// </summary>
        private static List<ISchema> RepeatSpecificMSMQQueueSettingsSchema()
        {
            SchemaContainers schema = new(ContainerType.accordion);
            // Fresh tab strip for this override. The two threshold builders return new field lists
            // on each call, so nothing is shared with the connection-level tab.
            SchemaContainers schemaTabstabss = new(ContainerType.tab);
            schemaTabstabss.AddSchemaInContainer("tabSpecificMessageQueue", "Message Queue Thresholds",
                GetMessageQueueThresholds());
            schemaTabstabss.AddSchemaInContainer("tabSpecificJournalQueue", "Journal Thresholds",
                GetJournalThresholds());
            // The nested tab strip is the last item in the field list, so it renders after the
            // name, description and age inputs.
            List<ISchema> schemaRepeat =
            [
                new SchemaInputAttrMsgs(nameof(SpecificQueue.Name), FieldType.text,
                    "Name",
                    "The exact name of the queue, if the actual queue changes name you need to change this configuration accordingly to match new configuration",
                    new AttributeRequired { Required = true}, new MessageRequired { Required = "TargetEntityName is mandatory" }),
                new SchemaInput(nameof(SpecificQueue.Description), FieldType.textarea, "Description", "User-friendly short description for this configuration"),
                new SchemaInputAttrMsgs(nameof(SpecificQueue.WarningTimeSpan), FieldType.text,
                    "Warning TimeSpan",
                    "The age of first message on the queue to trigger Warning alert",
                    new AttributeRequired { Required = true }, new MessageRequired { Required = "Warning TimeSpan is mandatory" }),
                new SchemaInputAttrMsgs(nameof(SpecificQueue.ErrorTimeSpan), FieldType.text,
                    "Error TimeSpan",
                    "The age of first message on the queue to trigger Error alert",
                    new AttributeRequired { Required = true }, new MessageRequired { Required = "Error TimeSpan is mandatory" }),
                schemaTabstabss
            ];

            // The header reads the override's `Name` through the parent MSMQ entry's index. The
            // container id text matches the one used in the ActiveMQ per-queue builder.
            schema.AddSchemaInContainer("accordionSpecificActiveMQQueues", $"Queue: {{{{$AutoField.this.MSMQs[$parent.$index].SpecificQueues[$index].Name}}}}", schemaRepeat);

            return
            [
                schema
            ];
        }
        #endregion

        #region ServiceBus
        /// <summary>
        /// Returns the repeat that lists every Azure Service Bus configuration, keyed
        /// `ServiceBuses` to match the header and label paths in the Service Bus builders.
        /// </summary>
        private static ISchema GetServiceBusConnections()
        {
            // Starting values for a Service Bus entry. It uses size evaluation with 100/500 count
            // limits and one-day/two-day ages. Queue and topic monitoring are both on, SAS keys
            // are off, and every list starts empty.
            var item = new ServiceBusOption(false)
            {
                Name = string.Empty,
                Description = string.Empty,
                EvaluationType = EvaluationType.Size,
                WarningTimeSpan = new TimeSpan(1, 0, 0, 0),
                ErrorTimeSpan = new TimeSpan(2, 0, 0, 0),
                ExcludedQueues = [],
                SpecificQueues = [],
                ExcludedTopics = [],
                SpecificTopics = [],
                QueueExcludeFilter = [],
                TopicExcludeFilter = [],
                WarningLimit = 100,
                ErrorLimit = 500,
                ResourceGroups = [],
                EnabledQueueMonitoring = true,
                EnabledTopicMonitoring = true,
                UseSASKeys = false,
                SASKeys = []
            };

            // The layout comes from `RepeatServiceBusesSchema`, and `Enabled` is assigned on
            // `item` only after this call.
            ISchema schema = new SchemaRepeat("ServiceBuses", "Azure Service Bus Configurations", "List of Resource Groups to include in monitoring", RepeatServiceBusesSchema(), item);
            item.Enabled = true;

            return schema;
        }

        /// <summary>
        /// Wraps each Service Bus entry in an accordion section holding five tabs: Basic, Queue
        /// thresholds, Topic thresholds, Resource groups and Authentication.
        /// </summary>
        private static List<ISchema> RepeatServiceBusesSchema()
        {
            List<ISchema> schemaTabs = [];

            SchemaContainers schemaAccordiontabss = new(ContainerType.accordion);
            SchemaContainers schemaTabstabss = new(ContainerType.tab);
            schemaTabstabss.AddSchemaInContainer("tabSBConnection", "<span><i class=\"far fa-fw fa-gear\" title=\"Basic settings\"></i></span> Basic", GetSBConnection());
            // The queue tab is built with the queue constant, so `GetSBEntitySchema` takes its
            // non-topic branch and binds the top-level threshold properties.
            schemaTabstabss.AddSchemaInContainer("tabSBQueueThresholds", "<span><i class=\"far fa-fw fa-sliders-h\" title=\"QueueThresholds\"></i></span> Queue thresholds", GetSBQueueThresholdsTab(MessageSystemType.Queue));
            // The topic tab is built with the topic constant, so its fields bind under
            // `TopicDefault` and `TopicSubscriptionDefault`.
            schemaTabstabss.AddSchemaInContainer("tabSBTopicThresholds", "<span><i class=\"far fa-fw fa-sliders-h\" title=\"TopicThresholds\"></i></span> Topic thresholds", GetSBTopicThresholdsTab(MessageSystemType.Topic));
            // The tab label shows the live count of configured resource groups via
            // `ResourceGroups.length`.
            schemaTabstabss.AddSchemaInContainer("tabAdvanced", "<span><i class=\"far fa-fw fa-layer-group\" title=\"Resource groups settings\"></i></span> Resource groups ({{$AutoField.this.ServiceBuses[$index].ResourceGroups.length}})", GetSBResourceGroupsTab());

            // Authentication
            schemaTabstabss.AddSchemaInContainer("tabSBAuthentication", "<span><i class=\"far fa-fw fa-user-secret\" title=\"Authentication settings\"></i></span> Authentication", GetSBAuthenticationTab());

            schemaTabs.Add(schemaTabstabss);

            // The filter icon appears when either `QueueExcludeFilter` or `TopicExcludeFilter` has
            // at least one entry, since Service Bus keeps separate exclusion lists for queues and
            // topics.
            schemaAccordiontabss.AddSchemaInContainer("ServiceBusesAccordion", "<span ng-show=\"!$AutoField.this.ServiceBuses[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span>" + " Configuration: {{$AutoField.this.ServiceBuses[$index].Name}}" + " <span ng-show=\"$AutoField.this.ServiceBuses[$index].QueueExcludeFilter.length > 0 || $AutoField.this.ServiceBuses[$index].TopicExcludeFilter.length > 0\"><i class=\"far fa-fw fa-filter text-warning\" title=\"Exclusion filter is applied\"></i></span>", schemaTabs);

            return
            [
                schemaAccordiontabss
            ];
        }

        /// <summary>
        /// Resource groups tab: a single repeat of `ResourceGroupSettings` entries, each starting
        /// enabled with an empty name.
        /// </summary>
        private static List<ISchema> GetSBResourceGroupsTab()
        {
            var item = new ResourceGroupSettings
            {
                Name = string.Empty,
                Enabled = true
            };
            // The repeat key `ResourceGroups` is also read by the tab label and by the per-group
            // header, so all three strings must agree.
            ISchema schema = new SchemaRepeat("ResourceGroups", "Resource group configurations", "Name of the Azure resource group to monitor", RepeatResourceGroupsSchema(), item);

            return
            [
                schema
            ];
        }

        /// <summary>
        /// Field layout for one resource group: an enable checkbox, a required name and an optional
        /// description, inside its own accordion section.
        /// </summary>
        private static List<ISchema> RepeatResourceGroupsSchema()
        {
            SchemaContainers schema = new(ContainerType.accordion);
            List<ISchema> schemaRepeat =
            [
                new SchemaCheckbox(nameof(ResourceGroupSettings.Enabled), "Enabled", "When checked, monitor Azure resources for this Resource Group"),
                new SchemaInputAttrMsgs(nameof(ResourceGroupSettings.Name), FieldType.text, "Name", "Provide the name of the resource group. TIP: Use the Details Action within the Subscription Resource in a Monitor View to manage the list of Resource Groups included in monitoring.", new AttributeRequired { Required = true }, new MessageRequired { Required = "Name is mandatory." }),
                new SchemaInput(nameof(ResourceGroupSettings.Description), FieldType.textarea, "Description", "Provide a user-friendly description")
            ];

            // The header marks a disabled group with a ban icon. It reads the group through
            // `$parent.$index` for the Service Bus entry and `$index` for the group.
            schema.AddSchemaInContainer("accordionResourceGroups", "<span ng-show=\"!$AutoField.this.ServiceBuses[$parent.$index].ResourceGroups[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span>" + " Resource Group: {{$AutoField.this.ServiceBuses[$parent.$index].ResourceGroups[$index].Name}}", schemaRepeat);

            return
            [
                schema
            ];
        }


        /// <summary>
        /// Service Bus authentication tab. Tenant, subscription, client ID and secret are always
        /// required, even when SAS keys are enabled, as the checkbox help text explains.
        /// </summary>
        private static List<ISchema> GetSBAuthenticationTab()
        {
            // `UseSASKeys` is a plain checkbox with no link to the SAS key repeat added below, so
            // that repeat stays visible whatever the checkbox state.
            List<ISchema> schemaServiceBusAuthentication = [
                new SchemaInputAttrMsgs(nameof(ServiceBusOption.TenantId), FieldType.text, "Tenant ID", "Provide the Tenant ID (GUID)", new AttributeRequired { Required = true }, new MessageRequired { Required = "Tenant ID is mandatory." }),
                new SchemaInputAttrMsgs(nameof(ServiceBusOption.SubscriptionId), FieldType.text, "Subscription ID", "Provide the Subscription ID (GUID)", new AttributeRequired { Required = true }, new MessageRequired { Required = "Subscription ID is mandatory." }),
                new SchemaInputAttrMsgs(nameof(ServiceBusOption.ClientId), FieldType.text, "Client ID", "Provide the Client ID (GUID)", new AttributeRequired { Required = true }, new MessageRequired { Required = "Client ID is mandatory." }),
                new SchemaInputAttrMsgs(nameof(ServiceBusOption.ClientSecret), FieldType.password, "Client Secret", "Provide the Client Secret (ends with =)", new AttributeRequired { Required = true }, new MessageRequired { Required = "Client Secret is mandatory." }),
                new SchemaInput(nameof(ServiceBusOption.UseSASKeys), FieldType.checkbox, "Use SAS Key", "When this option is checked, the SAS Key will be used to connect to the Azure Service Bus. Please note that you still need to use the Client ID to list Subscriptions, Resource Groups, and Namespaces.")
            ];

            // Each SAS key entry starts as a default-constructed `SASKeyInfo`. The description
            // asks for one entry per namespace, but nothing here enforces uniqueness.
            ISchema schemaSASKeys = new SchemaRepeat(nameof(ServiceBusOption.SASKeys), "SAS Keys", "Unique list of SAS Key configurations; one entry per Namespace", RepeatSASKeysSchema(), new SASKeyInfo());
            schemaServiceBusAuthentication.Add(schemaSASKeys);
            return schemaServiceBusAuthentication;
        }

        /// <summary>
        /// Basic tab for Service Bus: the enable checkbox, a required name and an optional
        /// description. There is no connection field, as access goes through the authentication
        /// tab.
        /// </summary>
        private static List<ISchema> GetSBConnection()
        {
            return new List<ISchema>
            {
                new SchemaInput(nameof(ServiceBusOption.Enabled), FieldType.checkbox, "Enable Service Bus Monitoring", "Enable monitoring for the configured Service Bus"),
                new SchemaInputAttrMsgs(nameof(ServiceBusOption.Name), FieldType.text,
                    "Configuration Name",
                    "Provide a user-friendly name for this configuration",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Configuration name is mandatory." }),
                new SchemaInput(nameof(ServiceBusOption.Description), FieldType.textarea,
                    "Description",
                    "Provide a short description for this configuration")
            };
        }

        /// <summary>
        /// Topic thresholds tab: the topic-branch default fields, then a repeat of topic-specific
        /// overrides, then the topic exclusion filters.
        /// </summary>
        private static List<ISchema> GetSBTopicThresholdsTab(string messagingSystemType)
        {
            List<ISchema> schemaSBTopicThresholds = new();
            // The caller passes the topic constant, which sends `GetSBEntitySchema` down its topic
            // branch.
            schemaSBTopicThresholds.AddRange(GetSBEntitySchema(messagingSystemType));

            // Starting values for a topic override: zero limits and ages, `EvaluationType.Quota`,
            // and an empty subscription list.
            var addsubscriptionInTopic = new SpecificTopic { TopicName = string.Empty, WarningLimit = 0, ErrorLimit = 0, WarningTimeSpan = TimeSpan.Zero, ErrorTimeSpan = TimeSpan.Zero, EvaluationType = EvaluationType.Quota, SpecificTopicSubscriptions = [] };
            // `RepeatSpecificSBSettingsSchema` is given the topic constant directly rather than
            // the parameter, so this repeat always builds the topic layout.
            var SBSpecificTopicsInTopic = new SchemaRepeat("SpecificTopics", "Specific topic settings", "List of specific topic configurations. These topics do not use global settings", RepeatSpecificSBSettingsSchema(MessageSystemType.Topic), addsubscriptionInTopic);

            schemaSBTopicThresholds.Add(SBSpecificTopicsInTopic);
            // The key `TopicExcludeFilter` must match the path chosen in the topic branch of
            // `RepeatSBExcludeFilterSchema` and the filter-icon test in the connection header.
            var SBTopicExcludeFilter = new SchemaRepeat("TopicExcludeFilter", "Topic exclusions filter", "List of RegEx-based expressions to determine what topics to include in monitoring. This feature supports a negative lookahead", RepeatSBExcludeFilterSchema(MessageSystemType.Topic), new ExcludeFilter { Filter = string.Empty });

            schemaSBTopicThresholds.Add(SBTopicExcludeFilter);

            return schemaSBTopicThresholds;
        }

        /// <summary>
        /// Queue thresholds tab with the same structure as the topic tab, using the top-level
        /// defaults, queue overrides and queue exclusion filters.
        /// </summary>
        private static List<ISchema> GetSBQueueThresholdsTab(string messagingSystemType)
        {
            List<ISchema> schemaSBTopicThresholds = new();
            schemaSBTopicThresholds.AddRange(GetSBEntitySchema(messagingSystemType));

            // Starting values for a queue override: zero limits and ages, `EvaluationType.Size`,
            // and message deletion on resubmit turned off.
            var itemSpecificQueues = new ServiceBusSpecificQueue { QueueName = string.Empty, WarningLimit = 0, ErrorLimit = 0, WarningTimeSpan = TimeSpan.Zero, ErrorTimeSpan = TimeSpan.Zero, EvaluationType = EvaluationType.Size, DeleteMessageOnResubmit = false };
            // The queue constant selects the queue layout in `GetRepeatSpecificServicBusSchema`
            // and the `SpecificQueues` header path.
            var SBSpecificQueues = new SchemaRepeat("SpecificQueues", "Specific queue settings", string.Empty, RepeatSpecificSBSettingsSchema(MessageSystemType.Queue), itemSpecificQueues);
            schemaSBTopicThresholds.Add(SBSpecificQueues);
            // The key `QueueExcludeFilter` matches the non-topic branch of
            // `RepeatSBExcludeFilterSchema`.
            var SBQueueExcludeFilter = new SchemaRepeat("QueueExcludeFilter", "Queue exclusions filter", "Whether the agent should exclude all queues that have a matching name with RegEx", RepeatSBExcludeFilterSchema(MessageSystemType.Queue), new ExcludeFilter { Filter = string.Empty });
            schemaSBTopicThresholds.Add(SBQueueExcludeFilter);

            return schemaSBTopicThresholds;
        }

        /// <summary>
        /// Returns the default threshold fields for either topics or queues. Any value that does
        /// not match the topic constant falls to the queue branch. `messagingSystemType` is also
        /// inserted into the help texts, so the wording reads "Queue" or "Topic".
        /// </summary>
        private static List<ISchema> GetSBEntitySchema(string messagingSystemType)
        {
            // Topic branch: fields bind under `TopicDefault` for the topic itself and
            // `TopicSubscriptionDefault` for its subscriptions, each with its own evaluation
            // select.
            if (Strings.Compare(messagingSystemType, MessageSystemType.Topic, true))
            {
                List<ISchema> schemaSBTopicThresholdsTab =
                [
                    new SchemaInput(nameof(ServiceBusOption.EnabledTopicMonitoring), FieldType.checkbox, "Enable Topic Monitoring", "Enable monitoring for Service Bus Topics"),
                    new SchemaSelect(nameof(ServiceBusOption.TopicDefault) + "." + nameof(QuotaTimeLimit.EvaluationType), "Topic Count Evaluation Type", $"The type of monitoring and evaluation being utilized for the {messagingSystemType}", "(key*1) as value for (key,value) in $AutoField.values.SimpleEvaluationTypePercent")
                ];

                // `QuotaTimeLimit.EvaluationType` and `QueueThreshold.EvaluationType` both give
                // the bare name `EvaluationType` through `nameof`. The select key and the
                // show-rule path therefore both resolve to `TopicDefault.EvaluationType`.
                schemaSBTopicThresholdsTab.Add(new SchemaInputAttrMsgs(nameof(ServiceBusOption.TopicDefault) + "." + nameof(QuotaTimeLimit.WarningQuota), FieldType.number, "Topic Warning Count Limit %", "Set the threshold quota value in percentage (0-100)", new AttrShowRequiredMaxMinOnSelect(nameof(ServiceBusOption.TopicDefault) + "." + nameof(QueueThreshold.EvaluationType), 2.ToString(), 3.ToString()) { Min = 0, Max = 100 }, new MessageRequired { Required = "Topic Warning quota is mandatory." }));
                // Percentages are limited to 0–100 and show only while the topic select is 2 or 3.
                // The topic select has no count fields, only quotas.
                schemaSBTopicThresholdsTab.Add(new SchemaInputAttrMsgs(nameof(ServiceBusOption.TopicDefault) + "." + nameof(QuotaTimeLimit.ErrorQuota), FieldType.number, "Topic Error Count Limit %", "Set the threshold quota value in percentage (0-100)", new AttrShowRequiredMaxMinOnSelect(nameof(ServiceBusOption.TopicDefault) + "." + nameof(QueueThreshold.EvaluationType), 2.ToString(), 3.ToString()) { Min = 0, Max = 100 }, new MessageRequired { Required = "Topic Error quota is mandatory." }));

                // The subscription select offers the full `EvaluationType` list, unlike the topic
                // select above, which uses `SimpleEvaluationTypePercent`.
                schemaSBTopicThresholdsTab.Add(new SchemaSelect(nameof(ServiceBusOption.TopicSubscriptionDefault) + "." + nameof(QuotaTimeLimit.EvaluationType), "Subscription Count Evaluation Type", $"The type of monitoring and evaluation being utilized for the {messagingSystemType}", "(key*1) as value for (key,value) in $AutoField.values.EvaluationType"));

                // Subscription counts show for 1 or 3 and accept 0 to `int.MaxValue`. Percentages
                // show for 2 or 3 and accept 0 to 100.
                schemaSBTopicThresholdsTab.Add(new SchemaInputAttrMsgs(nameof(ServiceBusOption.TopicSubscriptionDefault) + "." + nameof(QuotaTimeLimit.WarningLimit), FieldType.number, "Subscription Warning Count (default)", "The number of messages to exceed on the queue to trigger a Warning alert", new AttrShowRequiredMaxMinOnSelect(nameof(ServiceBusOption.TopicSubscriptionDefault) + "." + nameof(QueueThreshold.EvaluationType), 1.ToString(), 3.ToString()) { Min = 0, Max = int.MaxValue }, new MessageRequired { Required = "Subscription Warning Count is mandatory." }));
                schemaSBTopicThresholdsTab.Add(new SchemaInputAttrMsgs(nameof(ServiceBusOption.TopicSubscriptionDefault) + "." + nameof(QuotaTimeLimit.ErrorLimit), FieldType.number, "Subscription Error Count (default)", "The number of messages to exceed on the queue to trigger an Error alert", new AttrShowRequiredMaxMinOnSelect(nameof(ServiceBusOption.TopicSubscriptionDefault) + "." + nameof(QueueThreshold.EvaluationType), 1.ToString(), 3.ToString()) { Min = 0, Max = int.MaxValue }, new MessageRequired { Required = "Subscription Error Count is mandatory." }));
                schemaSBTopicThresholdsTab.Add(new SchemaInputAttrMsgs(nameof(ServiceBusOption.TopicSubscriptionDefault) + "." + nameof(QuotaTimeLimit.WarningQuota), FieldType.number, "Subscription Warning Count Limit % (default)", "Set the threshold quota value in percentage (0-100)", new AttrShowRequiredMaxMinOnSelect(nameof(ServiceBusOption.TopicSubscriptionDefault) + "." + nameof(QueueThreshold.EvaluationType), 2.ToString(), 3.ToString(), 3.ToString()) { Min = 0, Max = 100 }, new MessageRequired { Required = "Subscription Warning quota is mandatory." }));
                schemaSBTopicThresholdsTab.Add(new SchemaInputAttrMsgs(nameof(ServiceBusOption.TopicSubscriptionDefault) + "." + nameof(QuotaTimeLimit.ErrorQuota), FieldType.number, "Subscription Error Count Limit % (default)", "Set the threshold quota value in percentage (0-100)", new AttrShowRequiredMaxMinOnSelect(nameof(ServiceBusOption.TopicSubscriptionDefault) + "." + nameof(QueueThreshold.EvaluationType), 2.ToString(), 3.ToString(), 3.ToString()) { Min = 0, Max = 100 }, new MessageRequired { Required = "Subscription Error quota is mandatory." }));

                // Subscription age limits have no show rule and are always required. In the help
                // text, `7.12:30:59` means 7 days, 12 hours, 30 minutes and 59 seconds.
                schemaSBTopicThresholdsTab.Add(new SchemaInputAttrMsgs(nameof(ServiceBusOption.TopicSubscriptionDefault) + "." + nameof(QuotaTimeLimit.WarningTimeSpan), FieldType.text,
                    "Subscription Warning TimeSpan (default)",
                    $"The longest allowed timespan for the first message on {messagingSystemType} (days.hours:minutes:seconds e.g 7.12:30:59)",
                    new AttributeRequired { Required = true }, new MessageRequired { Required = "Subscription Warning TimeSpan is mandatory." }));
                schemaSBTopicThresholdsTab.Add(new SchemaInputAttrMsgs(nameof(ServiceBusOption.TopicSubscriptionDefault) + "." + nameof(QuotaTimeLimit.ErrorTimeSpan), FieldType.text,
                    "Subscription Error TimeSpan (default)",
                    $"The longest allowed timespan for the first message on {messagingSystemType} (days.hours:minutes:seconds e.g 7.12:30:59)",
                    new AttributeRequired { Required = true }, new MessageRequired { Required = "Subscription Error TimeSpan is mandatory." }));
                // The topic branch returns here, so the queue fields below are never mixed into
                // the topic tab.
                return schemaSBTopicThresholdsTab;
            }
            else
            {
                // Queue branch: fields bind to the top-level properties of the Service Bus entry.
                List<ISchema> schemaSBQueueThresholdsTab =
                [
                    new SchemaInput(nameof(ServiceBusOption.EnabledQueueMonitoring), FieldType.checkbox, "Enable Queue Monitoring", "Enable monitoring for the configured Service Bus Queue"),
                    new SchemaSelect(nameof(ServiceBusOption.EvaluationType), "Count Evaluation Type", $"The type of monitoring and evaluation being utilized for the {messagingSystemType}", "(key*1) as value for (key,value) in $AutoField.values.EvaluationType")
                ];
                // Counts show and are required while `EvaluationType` is 1 or 3, within 0 to
                // `int.MaxValue`.
                schemaSBQueueThresholdsTab.Add(new SchemaInputAttrMsgs(nameof(ServiceBusOption.WarningLimit), FieldType.number, "Warning Count", "The number of messages to exceed on the queue to trigger a Warning alert", new AttrShowRequiredMaxMinOnSelect(nameof(ServiceBusOption.EvaluationType), 1.ToString(), 3.ToString()){Min = 0, Max = int.MaxValue }, new MessageRequired { Required = "Warning Count is mandatory." }));
                schemaSBQueueThresholdsTab.Add(new SchemaInputAttrMsgs(nameof(ServiceBusOption.ErrorLimit), FieldType.number, "Error Count", "The number of messages to exceed on the queue to trigger an Error alert", new AttrShowRequiredMaxMinOnSelect(nameof(ServiceBusOption.EvaluationType), 1.ToString(), 3.ToString()) { Min = 0, Max = int.MaxValue }, new MessageRequired { Required = "Error Count is mandatory." }));
                // Percentages show while the type is 2 or 3 and are limited to 0–100. With type 3,
                // all four limit fields appear together.
                schemaSBQueueThresholdsTab.Add(new SchemaInputAttrMsgs(nameof(ServiceBusOption.WarningQuota), FieldType.number, "Warning Count Limit %", "Set the threshold quota value in percentage (0-100)", new AttrShowRequiredMaxMinOnSelect(nameof(ServiceBusOption.EvaluationType), 2.ToString(), 3.ToString()) { Min = 0, Max = 100 }, new MessageRequired { Required = "Warning quota is mandatory." }));
                schemaSBQueueThresholdsTab.Add(new SchemaInputAttrMsgs(nameof(ServiceBusOption.ErrorQuota), FieldType.number, "Error Count Limit %", "Set the threshold quota value in percentage (0-100)", new AttrShowRequiredMaxMinOnSelect(nameof(ServiceBusOption.EvaluationType), 2.ToString(), 3.ToString()) { Min = 0, Max = 100 }, new MessageRequired { Required = "Error quota is mandatory." }));

                // Queue age limits are always visible and required, whatever evaluation type is
                // chosen.
                schemaSBQueueThresholdsTab.Add(new SchemaInputAttrMsgs(nameof(ServiceBusOption.WarningTimeSpan), FieldType.text,
                    "Warning TimeSpan",
                    $"The longest allowed timespan for the first message on {messagingSystemType} (days.hours:minutes:seconds e.g 7.12:30:59)",
                    new AttributeRequired { Required = true }, new MessageRequired { Required = "Warning TimeSpan is mandatory." }));
                schemaSBQueueThresholdsTab.Add(new SchemaInputAttrMsgs(nameof(ServiceBusOption.ErrorTimeSpan), FieldType.text,
                    "Error TimeSpan",
                    $"The longest allowed timespan for the first message on {messagingSystemType} (days.hours:minutes:seconds e.g 7.12:30:59)",
                    new AttributeRequired { Required = true }, new MessageRequired { Required = "Error TimeSpan is mandatory." }));
                return schemaSBQueueThresholdsTab;
            }
        }

        /// <summary>
        /// Field layout for one SAS key entry: a required namespace name and a connection string
        /// shown as a password field without validation.
        /// </summary>
        private static List<ISchema> RepeatSASKeysSchema()
        {
            SchemaContainers schema = new(ContainerType.accordion);

            List<ISchema> schemaRepeat =
                [
                    new SchemaInputAttrMsgs(nameof(SASKeyInfo.NamespaceName), FieldType.text,
                        "Namespace Name",
                        "The name of the Service Bus Namespace",
                        new AttributeRequired { Required = true }, new MessageRequired { Required = "Namespace name is mandatory." }),
                    new SchemaInput(nameof(SASKeyInfo.ConnectionString), FieldType.password, "SAS Key (connection string from namespace level)", "Enter the connection string with all claims set (Manage, Send, Listen) to connect with a single namespace. If you are using multiple namespaces, you will need to create multiple configuration entries.")
                ];

            // The header shows the namespace name of this key, reached through the parent Service
            // Bus entry's index.
            schema.AddSchemaInContainer("accordionSASKeys", $"SAS Key: {{{{$AutoField.this.ServiceBuses[$parent.$index].SASKeys[$index].NamespaceName}}}}", schemaRepeat);

            return
            [
                schema
            ];
        }

        /// <summary>
        /// Field layout for one Service Bus exclusion filter. The shared expression field is
        /// wrapped in a header whose binding path depends on whether the list is for topics or
        /// queues.
        /// </summary>
        private static List<ISchema> RepeatSBExcludeFilterSchema(string messagingSystemType)
        {
            SchemaContainers schema = new(ContainerType.accordion);

            // The help text inserts the messaging type, for example "RegEx filter used to match
            // Topic names".
            List<ISchema> schemaRepeat =
            [
                new SchemaInputAttrMsgs(nameof(ExcludeFilter.Filter), FieldType.text, "Filter Expression", "RegEx filter used to match " + messagingSystemType + " names", new AttributeRequired { Required = true }, new MessageRequired { Required = "RegEx filter is mandatory." })
            ];

            // This comparison passes no third argument, unlike the calls in `GetSBEntitySchema`
            // and `RepeatSpecificSBSettingsSchema`.
            if (Strings.Compare(messagingSystemType, MessageSystemType.Topic))
            {
                // Both branches use the same container id and differ only in the list they read,
                // `TopicExcludeFilter` or `QueueExcludeFilter`.
                schema.AddSchemaInContainer("accordionSBExclusions", $"Filter: {{{{$AutoField.this.ServiceBuses[$parent.$index].TopicExcludeFilter[$index].Filter}}}}", schemaRepeat);
            }
            else
            {
                schema.AddSchemaInContainer("accordionSBExclusions", $"Filter: {{{{$AutoField.this.ServiceBuses[$parent.$index].QueueExcludeFilter[$index].Filter}}}}", schemaRepeat);
            }

            return
            [
                schema
            ];
        }

        /// <summary>
        /// Accordion wrapper for one Service Bus override. The header shows the namespace and the
        /// topic or queue name, separated by a pipe.
        /// </summary>
        private static List<ISchema> RepeatSpecificSBSettingsSchema(string messagingSystemType)
        {
            SchemaContainers schema = new(ContainerType.accordion);
            // The field list comes from `GetRepeatSpecificServicBusSchema` with the same type, so
            // the fields and the header always describe the same kind of entity.
            List<ISchema> schemaRepeat = GetRepeatSpecificServicBusSchema(messagingSystemType);
            // A topic header reads from `SpecificTopics` and `TopicName`; anything else reads from
            // `SpecificQueues` and `QueueName`.
            if (Strings.Compare(messagingSystemType, MessageSystemType.Topic, true))
                schema.AddSchemaInContainer("accordionSpecificActiveSBTopics", $"Topic: {{{{$AutoField.this.ServiceBuses[$parent.$index].SpecificTopics[$index].ServiceBusName}}}} | {{{{$AutoField.this.ServiceBuses[$parent.$index].SpecificTopics[$index].TopicName}}}}", schemaRepeat);
            else
                schema.AddSchemaInContainer("accordionSpecificActiveSBQueues", $"Queue: {{{{$AutoField.this.ServiceBuses[$parent.$index].SpecificQueues[$index].ServiceBusName}}}} | {{{{$AutoField.this.ServiceBuses[$parent.$index].SpecificQueues[$index].QueueName}}}}", schemaRepeat);

            return
            [
                schema
            ];
        }

        /// <summary>
        /// Builds the fields for one queue or topic override. A queue returns early; any other
        /// value falls through to the topic fields, which add a nested repeat of subscription
        /// overrides.
        /// </summary>
        private static List<ISchema> GetRepeatSpecificServicBusSchema(string messagingSystemType)
        {
            // The queue check is made first, so the code after the `if` block runs only when the
            // type does not match the queue constant.
            if (Strings.Compare(messagingSystemType, MessageSystemType.Queue, true))
            {
                List<ISchema> schemaRepeatServiceBus = new();

                // Only queue overrides expose a `DeleteMessageOnResubmit` checkbox at this level.
                // On topics it sits on each subscription override instead.
                schemaRepeatServiceBus.Add(new SchemaInput(nameof(ServiceBusSpecificQueue.DeleteMessageOnResubmit), FieldType.checkbox, "Delete Message on Resubmit", "Enable deletion of the original message after a successful resubmit operation. This setting can be overridden for individual resubmit operations."));
                schemaRepeatServiceBus.Add(new SchemaInputAttrMsgs(nameof(ServiceBusSpecificQueue.ServiceBusName), FieldType.text,
                    "Service Bus Namespace",
                    "Provide the name of the Service Bus Namespace",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Service Bus Namespace is mandatory." }));
                // The label is built from the type, for example "Queue Name", while the required
                // message is fixed text.
                schemaRepeatServiceBus.Add(new SchemaInputAttrMsgs(nameof(ServiceBusSpecificQueue.QueueName), FieldType.text,
                    messagingSystemType + " Name", "Provide the exact name of the " + messagingSystemType + ". Update this configuration if the " + messagingSystemType + " name changes.",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Queue Name is mandatory." }));
                schemaRepeatServiceBus.Add(new SchemaInput(nameof(ServiceBusSpecificQueue.Description), FieldType.textarea,
                    "Description",
                    "Provide a short description for this configuration"));
                // Queue overrides choose from the full `EvaluationType` list, so count and
                // percentage fields can both appear.
                schemaRepeatServiceBus.Add(new SchemaSelect(nameof(ServiceBusSpecificQueue.EvaluationType), "Count Evaluation Type", "The type of monitoring and evaluation being utilized for the " + messagingSystemType, "(key*1) as value for (key,value) in $AutoField.values.EvaluationType"));

                // The show rule is built by the custom attribute on `$data.EvaluationType`, so
                // counts appear for 1 or 3, with no min or max set.
                schemaRepeatServiceBus.Add(new SchemaInputAttrMsgs(nameof(ServiceBusSpecificQueue.WarningLimit), FieldType.number, "Warning Count", "The number of messages to exceed on the " + messagingSystemType + " to trigger a Warning alert", new RemoteConfigJsonHelper.AttributeShowOnSelect(nameof(ServiceBusSpecificQueue.EvaluationType), 1.ToString(), 3.ToString()), new MessageRequired{Required = "Warning Count is mandatory." }));
                schemaRepeatServiceBus.Add(new SchemaInputAttrMsgs(nameof(ServiceBusSpecificQueue.ErrorLimit), FieldType.number, "Error Count", "The number of messages to exceed on the " + messagingSystemType + " to trigger an Error alert", new RemoteConfigJsonHelper.AttributeShowOnSelect(nameof(ServiceBusSpecificQueue.EvaluationType), 1.ToString(), 3.ToString()), new MessageRequired { Required = "Error Count is mandatory." }));
                // Percentages appear for 2 or 3. This custom attribute, unlike
                // `AttrShowRequiredMaxMinOnSelect`, sets no 0–100 range.
                schemaRepeatServiceBus.Add(new SchemaInputAttrMsgs(nameof(ServiceBusSpecificQueue.WarningQuota), FieldType.number, "Warning Count Limit %", "The percentage of messages to exceed on the " + messagingSystemType + " to trigger a Warning alert", new RemoteConfigJsonHelper.AttributeShowOnSelect(nameof(ServiceBusSpecificQueue.EvaluationType), 2.ToString(), 3.ToString()), new MessageRequired { Required = "Warning Count Limit % is mandatory." }));
                schemaRepeatServiceBus.Add(new SchemaInputAttrMsgs(nameof(ServiceBusSpecificQueue.ErrorQuota), FieldType.number, "Error Count Limit %", "The percentage of messages to exceed on the " + messagingSystemType + " to trigger an Error alert", new RemoteConfigJsonHelper.AttributeShowOnSelect(nameof(ServiceBusSpecificQueue.EvaluationType), 2.ToString(), 3.ToString()), new MessageRequired { Required = "Error Count Limit % is mandatory." }));

                // Age limits are always required on each override, independent of the evaluation
                // type.
                schemaRepeatServiceBus.Add(new SchemaInputAttrMsgs(nameof(ServiceBusSpecificQueue.WarningTimeSpan), FieldType.text,
                    "Warning TimeSpan", "The age of the first message on the " + messagingSystemType + " to trigger a Warning alert",
                    new AttributeRequired { Required = true }, new MessageRequired { Required = "Warning TimeSpan is mandatory." }));
                schemaRepeatServiceBus.Add(new SchemaInputAttrMsgs(nameof(ServiceBusSpecificQueue.ErrorTimeSpan), FieldType.text,
                    "Error TimeSpan", "The age of the first message on the " + messagingSystemType + " to trigger an Error alert",
                    new AttributeRequired { Required = true }, new MessageRequired { Required = "Error TimeSpan is mandatory." }));

                return schemaRepeatServiceBus;
            }
            // Topic override fields. They follow the queue layout but bind `TopicName`, use the
            // `SimpleEvaluationTypePercent` list and have no resubmit checkbox.
            List<ISchema> schemaRepeatServiceBusTopic =
            [
                new SchemaInputAttrMsgs(nameof(SpecificTopic.ServiceBusName), FieldType.text,
                    "Service Bus Namespace",
                    "Provide the name of the Service Bus Namespace",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Service Bus Namespace is mandatory." }),
                new SchemaInputAttrMsgs(nameof(SpecificTopic.TopicName), FieldType.text,
                    messagingSystemType + " Name", $"Provide the exact name of the {messagingSystemType}. Update this configuration if the {messagingSystemType} name changes.",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Topic Name is mandatory." }),
                new SchemaInput(nameof(SpecificTopic.Description), FieldType.textarea, "Description", "Provide a short description for this configuration"),
                new SchemaSelect(nameof(SpecificTopic.EvaluationType), "Count Evaluation Type", "The type of monitoring and evaluation being utilized for the " + messagingSystemType, "(key*1) as value for (key,value) in $AutoField.values.SimpleEvaluationTypePercent"),
                new SchemaInputAttrMsgs(nameof(SpecificTopic.WarningLimit), FieldType.number, "Warning Count", "The number of messages to exceed on the " + messagingSystemType + " to trigger a Warning alert", new RemoteConfigJsonHelper.AttributeShowOnSelect(nameof(SpecificTopic.EvaluationType), 1.ToString(), 3.ToString()), new MessageRequired { Required = "Warning Count is mandatory." }),
                new SchemaInputAttrMsgs(nameof(SpecificTopic.ErrorLimit), FieldType.number, "Error Count", "The number of messages to exceed on the " + messagingSystemType + " to trigger an Error alert", new RemoteConfigJsonHelper.AttributeShowOnSelect(nameof(SpecificTopic.EvaluationType), 1.ToString(), 3.ToString()), new MessageRequired { Required = "Error Count is mandatory." }),
                new SchemaInputAttrMsgs(nameof(SpecificTopic.WarningQuota), FieldType.number, "Warning Count Limit %", "The percentage of messages to exceed on the " + messagingSystemType + " to trigger a Warning alert", new RemoteConfigJsonHelper.AttributeShowOnSelect(nameof(SpecificTopic.EvaluationType), 2.ToString(), 3.ToString()), new MessageRequired { Required = "Warning Count Limit % is mandatory." }),
                new SchemaInputAttrMsgs(nameof(SpecificTopic.ErrorQuota), FieldType.number, "Error Count Limit %", "The percentage of messages to exceed on the " + messagingSystemType + " to trigger an Error alert", new RemoteConfigJsonHelper.AttributeShowOnSelect(nameof(SpecificTopic.EvaluationType), 2.ToString(), 3.ToString()), new MessageRequired { Required = "Error Count Limit % is mandatory." }),
                new SchemaInputAttrMsgs(nameof(SpecificTopic.WarningTimeSpan), FieldType.text,
                        "Warning TimeSpan", "The age of the first message on the " + messagingSystemType + " to trigger a Warning alert",
                        new AttributeRequired { Required = true }, new MessageRequired { Required = "Warning TimeSpan is mandatory." }),
                new SchemaInputAttrMsgs(nameof(SpecificTopic.ErrorTimeSpan), FieldType.text,
                        "Error TimeSpan", "The age of the first message on the " + messagingSystemType + " to trigger an Error alert",
                        new AttributeRequired { Required = true }, new MessageRequired { Required = "Error TimeSpan is mandatory." })
            ];

            // Starting values for a subscription override: empty name and description, zero limits
            // and ages, and `EvaluationType.Size`.
            var SBItemSpecificTopics = new SpecificTopicSubscription { SubscriptionName = string.Empty, Description = "", ErrorLimit = 0, WarningLimit = 0, ErrorTimeSpan = TimeSpan.Zero, WarningTimeSpan = TimeSpan.Zero, EvaluationType = EvaluationType.Size };
            // The repeat key `SpecificSubscription` must match the last segment of the header path
            // built in `RepeatSpecificSubscriptionInTopicSBSettingsSchema`.
            SchemaRepeat SBSpecificTopics = new("SpecificSubscription", "Specific Subscription Settings", "List of Subscriptions with specific settings", RepeatSpecificSubscriptionInTopicSBSettingsSchema(), SBItemSpecificTopics);
            schemaRepeatServiceBusTopic.Add(SBSpecificTopics);

            return schemaRepeatServiceBusTopic;
        }

        /// <summary>
        /// Accordion wrapper for one subscription override. It sits three repeats deep: Service Bus
        /// entry, then topic override, then subscription.
        /// </summary>
        private static List<ISchema> RepeatSpecificSubscriptionInTopicSBSettingsSchema()
        {
            SchemaContainers schema = new(ContainerType.accordion);
            List<ISchema> schemaRepeat = GetRepeatSpecificSubscriptionInTopicServicBusSchema();
            // `$parent.$parent.$index` selects the Service Bus entry, `$parent.$index` the topic
            // and `$index` the subscription. For example, the third subscription of the first
            // topic in the second Service Bus reads
            // `ServiceBuses[1].SpecificTopics[0].SpecificSubscription[2]`.
            var routingKey = $"Subscription: {{{{$AutoField.this.ServiceBuses[$parent.$parent.$index].SpecificTopics[$parent.$index].ServiceBusName}}}} | {{{{$AutoField.this.ServiceBuses[$parent.$parent.$index].SpecificTopics[$parent.$index].TopicName}}}} | {{{{$AutoField.this.ServiceBuses[$parent.$parent.$index].SpecificTopics[$parent.$index].SpecificSubscription[$index].SubscriptionName}}}}";
            schema.AddSchemaInContainer("accordionSpecificActiveSBSubscriptionsInTopic", routingKey, schemaRepeat);

            return
            [
                schema
            ];
        }

        /// <summary>
        /// Fields for one subscription override: a required name, a description, the
        /// resubmit-delete checkbox, an evaluation select, count and percentage limits, and two
        /// always-required ages.
        /// </summary>
        private static List<ISchema> GetRepeatSpecificSubscriptionInTopicServicBusSchema()
        {
            // Counts use the custom show attribute with no range. Percentages use
            // `AttrShowRequiredMaxMinOnSelect` with a 0–100 range, so the two pairs are validated
            // differently.
            List<ISchema> schemaRepeatServiceBusTopic =
                [
                    new SchemaInputAttrMsgs(nameof(SpecificTopicSubscription.SubscriptionName), FieldType.text, "Subscription Name", "Provide the exact name of the Subscription in Topic. Update this configuration if the Subscription name changes.", new AttributeRequired { Required = true }, new MessageRequired { Required = "Subscription Name is mandatory." }),
                    new SchemaInput(nameof(SpecificTopicSubscription.Description), FieldType.textarea, "Description", "Provide a short description for this configuration."),
                    new SchemaInput(nameof(SpecificTopicSubscription.DeleteMessageOnResubmit), FieldType.checkbox, "Delete Message on Resubmit", "Enable deletion of the original message after a successful resubmit operation. This setting can be overridden for individual resubmit operations."),
                    new SchemaSelect(nameof(SpecificTopicSubscription.EvaluationType), "Count Evaluation Type", "The type of evaluation to use based on the Subscription Topic depth", "(key*1) as value for (key,value) in $AutoField.values.EvaluationType"),
                    new SchemaInputAttrMsgs(nameof(SpecificTopicSubscription.WarningLimit), FieldType.number, "Warning Count", "The minimum number of messages required to trigger a Warning alert (>0)", new RemoteConfigJsonHelper.AttributeShowOnSelect(nameof(SpecificTopicSubscription.EvaluationType), 1.ToString(), 3.ToString()), new MessageRequired { Required = "Warning Count is mandatory." }),
                    new SchemaInputAttrMsgs(nameof(SpecificTopicSubscription.ErrorLimit), FieldType.number, "Error Count", "The minimum number of messages required to trigger an Error alert (>0)", new RemoteConfigJsonHelper.AttributeShowOnSelect(nameof(SpecificTopicSubscription.EvaluationType), 1.ToString(), 3.ToString()), new MessageRequired { Required = "Error Count is mandatory." }),
                    new SchemaInputAttrMsgs(nameof(SpecificTopicSubscription.WarningQuota), FieldType.number, "Warning Count Limit %", "Set the threshold quota value in percentage (0-100)", new AttrShowRequiredMaxMinOnSelect(nameof(SpecificTopicSubscription.EvaluationType), 2.ToString(), 3.ToString()) { Min = 0, Max = 100 }, new MessageRequired { Required = "Warning quota is mandatory." }),
                    new SchemaInputAttrMsgs(nameof(SpecificTopicSubscription.ErrorQuota), FieldType.number, "Error Count Limit %", "Set the threshold quota value in percentage (0-100)", new AttrShowRequiredMaxMinOnSelect(nameof(SpecificTopicSubscription.EvaluationType), 2.ToString(), 3.ToString()) { Min = 0, Max = 100 }, new MessageRequired { Required = "Error quota is mandatory." }),
                    new SchemaInputAttrMsgs(nameof(SpecificTopicSubscription.WarningTimeSpan), FieldType.text, "Warning TimeSpan", "The age of the first message in the subscription topic that will trigger a Warning alert", new AttributeRequired { Required = true }, new MessageRequired { Required = "Warning TimeSpan is mandatory." }),
                    new SchemaInputAttrMsgs(nameof(SpecificTopicSubscription.ErrorTimeSpan), FieldType.text, "Error TimeSpan", "The age of the first message in the subscription topic that will trigger an Error alert", new AttributeRequired { Required = true }, new MessageRequired { Required = "Error TimeSpan is mandatory." })
                ];

            return schemaRepeatServiceBusTopic;
        }
        #endregion

        /// <summary>
        /// Public entry point. It assembles the four broker tabs and the settings tab into one
        /// container and returns the JSON text produced by `JsonConvert.SerializeObject`.
        /// </summary>
        public static string GetSchema()
        {
            // `values` carries the static lookup lists, such as `EvaluationType` and
            // `SimpleEvaluationType`, that the select expressions read through
            // `$AutoField.values`.
            var json2 = new AutoFieldsContainer
            {
                values = new StaticValues(),
                schema = []
            };
            // Top-level tab strip. The tabs appear in call order: ActiveMQ, MSMQ, Service Bus,
            // AnypointMQ, then Settings.
            SchemaContainers schema = new(ContainerType.tab);
            // Each broker tab label shows the number of configured entries by reading the repeat's
            // `.length`. An empty list shows, for example, "ActiveMQ (0)".
            schema.AddSchemaInContainer("tabActiveMQs", "ActiveMQ ({{$AutoField.this.ActiveMQs.length}})", GetActiveMQConnections());
            schema.AddSchemaInContainer("tabMSMQ", "MSMQ ({{$AutoField.this.MSMQs.length}})", GetMSMQConnections());
            schema.AddSchemaInContainer("tabServiceBus", "Azure Service Bus ({{$AutoField.this.ServiceBuses.length}})", GetServiceBusConnections());
            schema.AddSchemaInContainer("tabAnypointMQ", "AnypointMQ ({{$AutoField.this.AnypointMQs.length}})", GetAnypointMQConnections());
            // The Settings tab label shows a bug icon while the top-level `Debug` flag is on.
            schema.AddSchemaInContainer("tabSettings", "<span ng-show=\"$AutoField.this.Debug\"><i class=\"far fa-fw fa-bug text-warning\" title=\"Disabled\"></i></span> Settings", GetSettings());
            // Only the single tab container is added, so every broker and setting field sits under
            // one of these five tabs.
            json2.AddSchema(schema);
            return JsonConvert.SerializeObject(json2);
        }

        /// <summary>
        /// Settings tab fields, bound directly to the top-level `Environment`, `PollingInterval`
        /// and `Debug` keys. These are string literals rather than `nameof`.
        /// </summary>
        private static List<ISchema> GetSettings()
        {
            // The polling interval is in seconds and must be at least 60, so a value like 30 fails
            // the minimum. Environment is required, and Debug is a plain checkbox.
            return new List<ISchema>
            {
                new SchemaInputAttrMsgs("Environment", FieldType.text,
                "Environment", "Specify the target environment type, e.g., Test, Prod, or QA",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Environment name is mandatory" }),
                new SchemaInputAttrMsgs("PollingInterval", FieldType.number,
                    "Polling Interval",
                    "Set the polling interval in seconds",
                    new AttributeRequiredMaxMin { Required = true, Max = int.MaxValue, Min = 60 },
                    new MessageRequired { Required = "Polling interval is mandatory" }),
                new SchemaCheckbox("Debug", "Debug Mode", "Enable this option to log detailed debug information. Disabled by default")
            };
        }
    }
}
