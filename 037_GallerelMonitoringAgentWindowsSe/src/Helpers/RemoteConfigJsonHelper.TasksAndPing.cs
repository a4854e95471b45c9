/*
 * Builds the form-schema trees for three sections of the agent's remote configuration: Windows
 * scheduled-task monitoring, ping targets and event log monitoring. Each builder returns a new
 * list of ISchema nodes and shares no state with the others. Leaf fields (inputs, checkboxes) sit
 * inside accordion or tab containers. SchemaRepeat nodes pair a per-row field schema with a
 * default model for new rows. Data flows downward: the top-level builders call repeat-row
 * builders, and those call tab builders. A field name is a dotted path from the settings root at
 * the top level, and relative to the current row inside a repeat.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;
namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
    public static partial class RemoteConfigJsonHelper
    {
        /// <summary>
        /// Fields for the scheduled-task General tab. The names are dotted paths under
        /// WindowsScheduledTaskOptions, so the values bind to that object in the settings root
        /// rather than to a repeated row.
        /// </summary>
        private static List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> ScheduledTasksGeneralTab()
        {
            // PollingInterval is tied to the WindowsScheduledTaskOptions.Enabled checkbox and
            // given 3600 then 30. This matches the 30-3600 second range quoted for ping Duration.
            // The three time spans are free text rather than numbers, so their
            // days.hours:minutes:seconds format rests on the help text, not on the field type.
            return new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema>
                {
                    new SchemaInputAttrMsgs(
                        "WindowsScheduledTaskOptions.PollingInterval",
                        FieldType.number,
                        "Min polling interval",
                        "Specify the minimum polling interval in seconds between attempts to Monitor Scheduled Tasks",
                        new Gallerel.Libraries.Models.Generic.AutoFields.Attributes.AttrShowRequiredMaxMinOnCheckbox("WindowsScheduledTaskOptions.Enabled", 3600, 30),
                        new Gallerel.Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "Polling Interval for Scheduled Tasks is required" }),

                    new SchemaInputAttrMsgs(
                        "WindowsScheduledTaskOptions.WarningTimeSpan",
                        FieldType.text,
                        "<i class='far fa-fw fa-exclamation-triangle text-warning'></i> Warning Time Span",
                        "The longest allowed timespan since last run (days.hours:minutes:seconds e.g 7.12:30:59)",
                        new Gallerel.Libraries.Models.Generic.AutoFields.Attributes.AttributeRequired { Required = true },
                        new Gallerel.Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "Warning Time Span" }),

                    new SchemaInputAttrMsgs(
                        "WindowsScheduledTaskOptions.ErrorTimeSpan",
                        FieldType.text,
                        "<i class='far fa-fw fa-times text-danger'></i> Error Time Span",
                        "The longest allowed timespan since last run (days.hours:minutes:seconds e.g 7.12:30:59)",
                        new Gallerel.Libraries.Models.Generic.AutoFields.Attributes.AttributeRequired { Required = true },
                        new Gallerel.Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "Error Time Span" }),

                    new SchemaInputAttrMsgs(
                        "WindowsScheduledTaskOptions.MaxLookBackTime",
                        FieldType.text,
                        "Max look back time",
                        "Maximum time window to evaluate scheduled task history (days.hours:minutes:seconds e.g 7.00:00:00)",
                        new Gallerel.Libraries.Models.Generic.AutoFields.Attributes.AttributeRequired { Required = true },
                        new Gallerel.Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "Max look back time" })
                };
        }

        /// <summary>
        /// Builds the Include tab: two global checkboxes followed by a repeatable list of per-task
        /// overrides.
        /// </summary>
        private static List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> ScheduledTasksIncludeTab()
        {
            // The SchemaRepeat takes its per-row layout from
            // RepeatWindowsScheduledTaskSpecificsSchema. Its default row comes from
            // WindowsScheduledTaskSpecificModel, and each call creates a fresh default object.
            var baseSchema = new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema>
                {
                    new SchemaCheckbox(
                        "WindowsScheduledTaskOptions.IncludeDisabled",
                        "Include Disabled Scheduled Tasks",
                        "When checked, include disabled scheduled tasks in the Monitoring"),

                    new SchemaCheckbox(
                        "WindowsScheduledTaskOptions.IncludeMicrosoftWindows",
                        @"Include all Scheduled Tasks in folder '\Microsoft\Windows'",
                        "When checked, all internal Windows scheduled tasks are monitored. To include a specific scheduled task; manually add it as a specific configuration"),



                    new SchemaRepeat("WindowsScheduledTaskSpecifics",
                        "Specific scheduled tasks",
                        "List of Scheduled Tasks with a specific configuration. You can manually add tasks here OR use the Exclusion tab with powerful RegEx patterns (supports negative lookahead like (?!pattern) to exclude matching tasks, or positive patterns to include only specific tasks). This provides granular control over which tasks are monitored.",
                        RepeatWindowsScheduledTaskSpecificsSchema(), WindowsScheduledTaskSpecificModel())
                };
            // The list is returned as built. No entries are added after construction.
            return baseSchema;
        }

        /// <summary>
        /// Builds the Exclusion tab as one repeatable list of regex filter rows bound to
        /// WindowsScheduledTaskFilters.
        /// </summary>
        private static List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> ScheduledTasksExclude()
        {
            // A new filter row starts with an empty Filter string. The Filter field is marked
            // required, so the row has to be filled in before the form counts as complete.
            return new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema>
                {
                    new SchemaRepeat("WindowsScheduledTaskFilters",
                        "Exclusion(s)",
                        "Exclude scheduled task(s) using powerful RegEx patterns (matches against 'Folder\\Name'). Supports advanced regex features: Use negative lookahead (?!pattern) to exclude specific tasks while including others (e.g., '^(?!.*\\Microsoft\\Windows).*' excludes all Microsoft\\Windows tasks). Use positive patterns to include only specific tasks (e.g., '^\\\\MyCompany\\.*' includes only MyCompany folder tasks). Combine patterns with | for OR logic. This gives you complete control over task filtering.",
                        RepeatWindowsScheduledTaskFiltersSchema(), new WindowsScheduledTaskFilter { Filter = string.Empty })
                };
        }

        /// <summary>
        /// Builds the ping section: a single SchemaRepeat over PingOptions, wrapped in a list so it
        /// matches the shape the other section builders return.
        /// </summary>
        private static List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> PingSettings()
        {
            // The list starts empty and gets exactly one entry.
            var schemaList = new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema>();

            // The description argument is string.Empty, so the repeat has only its title. Each new
            // row is seeded from PingModel.
            var repeatPingSchema = new SchemaRepeat(
                "PingOptions",
                "List of Ping configurations to monitor",
                string.Empty,
                RepeatPingListSchema(), PingModel());

            // This is the only node in the ping section. Row layout and tabs are nested inside it.
            schemaList.Add(repeatPingSchema);

            // The caller receives a one-element list.
            return schemaList;
        }

        /// <summary>
        /// Default values for a newly added ping row. A new object is returned on each call, so
        /// rows never share one default instance.
        /// </summary>
        private static PingOptions PingModel()
        {
            // Enabled starts true, which makes Address required at once through its
            // checkbox-linked attribute. Both names start empty and must be entered. The limits
            // (100 ms warning, 500 ms error, 60 s duration) fall inside the ranges set in
            // PingThresholdsTab.
            return new PingOptions
            {
                Enabled = true,
                Duration = 60,
                WarningLimit = 100,
                ErrorLimit = 500,
                Address = string.Empty,
                Name = string.Empty
            };
        }

        /// <summary>
        /// Builds the layout of one ping row: an Enabled checkbox and a tab strip, all wrapped in
        /// an accordion panel whose header shows the row's name.
        /// </summary>
        private static List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> RepeatPingListSchema()
        {
            // The outer accordion becomes the only element returned. Its header is set when schema
            // is added to it below.
            var containerTab = new SchemaContainers(ContainerType.accordion);
            // The tab container holds the General and Thresholds tabs. It goes into schema before
            // those tabs are added.
            var containerUl = new SchemaContainers(ContainerType.tab);

            // containerUl is placed here while still empty. The tabs added afterwards rely on this
            // list holding the same container object that AddSchemaInContainer fills. Inside the
            // help template, $parent.$index selects the group and $index selects the ping row
            // within it. For example, group 0 and row 2 resolve to
            // Groups[0].PingOptions[2].Address.
            var schema = new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema>
                {
                    new SchemaInput(
                        "Enabled",
                        FieldType.checkbox,
                        "Enable Ping Monitoring for this configuration",
                        "When checked, the '{{$AutoField.this.Groups[$parent.$index].Address}}' performs the ping operation against '{{$AutoField.this.Groups[$parent.$index].PingOptions[$index].Address}}'."),

                    // Tabs
                    containerUl
                };

            // General Configuration
            containerUl.AddSchemaInContainer(
                "pingGeneralTab",
                "<span><i class=\"fa fa-fw fa-gear\" title=\"Basic settings\"></i></span> General",
                PingGeneralTab());

            // Threshold/Criteria
            containerUl.AddSchemaInContainer(
                "pingThresholds",
                "<span><i class=\"fa fa-fw fa-square-sliders\" title=\"Ping thresholds\"></i></span> Thresholds",
                PingThresholdsTab());

            // Add the UL that contains all Tabs
            containerTab.AddSchemaInContainer(
                "accordionPing",
                "<span ng-show=\"!$AutoField.this.Groups[$parent.$index].PingOptions[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Ping: {{$AutoField.this.Groups[$parent.$index].PingOptions[$index].Name}}", schema);

            // Return the TabPanel structure
            return new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema>
                {
                    containerTab
                };
        }
        /// <summary>
        /// Fields on a ping row's General tab. The names are relative, so they bind to the current
        /// PingOptions row.
        /// </summary>
        private static List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> PingGeneralTab()
        {
            // Name is always required, but Address is required only while the row's Enabled
            // checkbox is ticked. Description passes FieldType.NotSet, a not-required attribute
            // and null in place of a required message.
            return new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema>
                {
                    new SchemaInputAttrMsgs(
                        "Name",
                        FieldType.text,
                        "Name",
                        "The display name for this Ping configuration, also becomes the Resource name in Monitor Views",
                        new Gallerel.Libraries.Models.Generic.AutoFields.Attributes.AttributeRequired { Required = true },
                        new Gallerel.Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "Display Name for Ping is required" }),

                    new SchemaInputAttrMsgs(
                        "Description",
                        FieldType.NotSet,
                        "Description",
                        "User-friendly short description for this configuration",
                        new Gallerel.Libraries.Models.Generic.AutoFields.Attributes.AttributeRequired { Required = false }, null),

                    new SchemaInputAttrMsgs(
                        "Address",
                        FieldType.text,
                        "Target (Host name or IP-address)",
                        "The target Host Name or IP-address of the device to ping",
                        new Gallerel.Libraries.Models.Generic.AutoFields.Attributes.AttrShowRequiredOnCheckbox("Enabled"),
                        new Gallerel.Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "Host name or IP-address is required" })
                };
        }

        /// <summary>
        /// Threshold fields for a ping row. Each one is tied to the row's Enabled checkbox and is
        /// given a maximum and a minimum.
        /// </summary>
        private static List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> PingThresholdsTab()
        {
            // Both limits are given 4000 then 0 (milliseconds per the labels), and Duration is
            // given 3600 then 30, which matches its quoted 30-3600 range. The help templates read
            // the same row's Duration, so a row with Duration 60 reads "for more than 60 seconds".
            return new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema>
                {
                    new SchemaInputAttrMsgs(
                        "WarningLimit",
                        FieldType.number,
                        "Response time Warning threshold (ms)",
                        @"When the response time exceed this threshold for more than {{$AutoField.this.Groups[$parent.$index].PingOptions[$index].Duration}} seconds (Duration) a Warning is triggered",
                        new Gallerel.Libraries.Models.Generic.AutoFields.Attributes.AttrShowRequiredMaxMinOnCheckbox("Enabled", 4000, 0),
                        new Gallerel.Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "Ping Response time Warning threshold is required" }),

                    new SchemaInputAttrMsgs(
                        "ErrorLimit",
                        FieldType.number,
                        "Response time Error threshold (ms)",
                        @"When the response time exceed this threshold for more than {{$AutoField.this.Groups[$parent.$index].PingOptions[$index].Duration}} seconds (Duration) an Error is triggered",
                        new Gallerel.Libraries.Models.Generic.AutoFields.Attributes.AttrShowRequiredMaxMinOnCheckbox("Enabled", 4000, 0),
                        new Gallerel.Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "Ping Response time Error threshold is required" }),

                    new SchemaInputAttrMsgs(
                        "Duration",
                        FieldType.number,
                        "Lookback time",
                        "Alert when the ping response times consistently breaches the Monitoring thresholds looking this far back in time (30-3600)",
                        new Gallerel.Libraries.Models.Generic.AutoFields.Attributes.AttrShowRequiredMaxMinOnCheckbox("Enabled", 3600, 30),
                        new Gallerel.Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "Ping duration is required (30-3600)" })
                };
        }

        /// <summary>
        /// Builds the event log section the same way PingSettings builds the ping section: one
        /// SchemaRepeat over EventLogOptions inside a single-element list.
        /// </summary>
        private static List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> EventLogsSettings()
        {
            // The list starts empty and gets exactly one entry.
            var schemaList = new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema>();

            // New rows are seeded from EventLogOptions.DefaultSettings() instead of a local model
            // builder such as PingModel.
            var repeatEventLogSchema = new SchemaRepeat(
                "EventLogOptions",
                "List of Event Log configurations to monitor",
                string.Empty,
                RepeatEventLogsListSchema(), EventLogOptions.DefaultSettings());

            // This is the only node in the event log section.
            schemaList.Add(repeatEventLogSchema);

            // The caller receives a one-element list.
            return schemaList;
        }

        /// <summary>
        /// Per-row layout for the Exclusion repeat: a single required text field holding the regex.
        /// </summary>
        private static List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> RepeatWindowsScheduledTaskFiltersSchema()
        {
            // Filter is plain text. The field type does not check the pattern's syntax, and the
            // help string is the only guidance on .NET regex form.
            return new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema>
                {
                    new SchemaInputAttrMsgs(
                        "Filter",
                        FieldType.text,
                        "RegEx filter expression",
                        "RegEx pattern matched against 'Folder\\Task Name'. Examples: '^\\\\Microsoft\\Windows\\.*' (all Microsoft\\Windows tasks), '^(?!.*\\\\Microsoft\\Windows).*' (exclude Microsoft\\Windows folder using negative lookahead), 'Backup|Maintenance' (tasks with Backup OR Maintenance in name), '^\\\\MyFolder\\(?!Test).*' (MyFolder tasks except those starting with Test). Full .NET regex syntax supported.",
                        new Gallerel.Libraries.Models.Generic.AutoFields.Attributes.AttributeRequired { Required = true },
                        new Gallerel.Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "Filter expression is required" })
                };
        }

        /// <summary>
        /// Default values for a newly added scheduled-task override row. A new object and a new
        /// exit-code list are built on each call.
        /// </summary>
        private static WindowsScheduledTaskSpecific WindowsScheduledTaskSpecificModel()
        {
            // Name starts as the placeholder path \Folder\Task Name. Warning and Error spans are
            // both 2 hours, ExpectedExitCodes is empty, AllowDisabled is false and
            // ClearDateTimeUtc is null.
            return new WindowsScheduledTaskSpecific
                {
                    Name = @"\Folder\Task Name",
                    WarningTimeSpan = System.TimeSpan.FromHours(2),
                    ErrorTimeSpan = System.TimeSpan.FromHours(2),
                    ExpectedExitCodes = new List<ExitCode>(),
                    AllowDisabled = false,
                    ClearDateTimeUtc = null
                };
        }

        /// <summary>
        /// Builds the layout of one scheduled-task override row inside an accordion panel. It also
        /// nests a second repeat for that task's expected exit codes.
        /// </summary>
        private static List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> RepeatWindowsScheduledTaskSpecificsSchema()
        {
            // This accordion becomes the only element returned. Its header template shows the task
            // name of the current row.
            var container = new SchemaContainers(ContainerType.accordion);

            // The fields are relative names bound to the current WindowsScheduledTaskSpecifics
            // row. The time spans are required text, and AllowDisabled is a plain checkbox with no
            // attributes.
            var schema = new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema>
                {
                    new SchemaInputAttrMsgs(
                        "Name",
                        FieldType.text,
                        "Fully qualified name",
                        @"Path and Name of the task for this specific i.e. \Folder\Task Name",
                        new Gallerel.Libraries.Models.Generic.AutoFields.Attributes.AttributeRequired { Required = true },
                        new Gallerel.Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "Name is required" }),

                    new SchemaInput(
                        "AllowDisabled",
                        FieldType.checkbox,
                        "Allow disabled",
                        "When checked, the task being disabled is not treated as an Error"),

                    new SchemaInputAttrMsgs(
                        "WarningTimeSpan",
                        FieldType.text,
                        "<i class='far fa-fw fa-exclamation-triangle text-warning'></i> Warning time span",
                        "The longest allowed timespan since last run (days.hours:minutes:seconds e.g 7.12:30:59)",
                        new Gallerel.Libraries.Models.Generic.AutoFields.Attributes.AttributeRequired { Required = true },
                        new Gallerel.Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "Warning Time Span" }),

                    new SchemaInputAttrMsgs(
                        "ErrorTimeSpan",
                        FieldType.text,
                        "<i class='far fa-fw fa-times text-danger'></i> Error time span",
                        "The longest allowed timespan since last run (days.hours:minutes:seconds e.g 7.12:30:59)",
                        new Gallerel.Libraries.Models.Generic.AutoFields.Attributes.AttributeRequired { Required = true },
                        new Gallerel.Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "Error Time Span" })
                };

            // Exit codes form a nested repeat inside each task row. A new exit-code row starts
            // with Value set to the string "0x41306", which shows the hex form the help text
            // accepts.
            var repeatExitCodeSchema = new SchemaRepeat("ExpectedExitCodes",
                "Expected exit codes",
                string.Empty,
                RepeatWindowsScheduledTaskSpecificsExitCodesSchema(), new ExitCode { Value = "0x41306" });
            // The exit-code repeat is appended after the four fields, so it renders last in the
            // panel.
            schema.Add(repeatExitCodeSchema);

            // Add all schemas to the container
            container.AddSchemaInContainer("WindowsScheduledTaskSpecifics", @"Task: {{$AutoField.this.Groups[$parent.$index].WindowsScheduledTaskSpecifics[$index].Name}}", schema);

            // The row layout returned to the SchemaRepeat is one accordion container holding the
            // whole row.
            return new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> { container };
        }

        /// <summary>
        /// Per-row layout for the nested exit-code repeat: one required text field inside an
        /// accordion panel.
        /// </summary>
        private static List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> RepeatWindowsScheduledTaskSpecificsExitCodesSchema()
        {
            // Value is text, not number, so both hex strings and negative decimals can be entered.
            // Turning the text into a number is left to whatever reads it.
            var schema = new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema>
                {
                    new SchemaInputAttrMsgs(
                        "Value",
                        FieldType.text,
                        "Exit code",
                        "HEX or decimal exit code for the task (default OK values are 0, -2147479295, 267009 or -2147023840)",
                        new Gallerel.Libraries.Models.Generic.AutoFields.Attributes.AttributeRequired { Required = true },
                        new Gallerel.Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "Value is required" }),
                };

            // This accordion is one level deeper than the task row's accordion, and that affects
            // the index chain used in its header.
            var container = new SchemaContainers(ContainerType.accordion);

            // The header reaches back through two enclosing repeats. $parent.$parent.$index
            // selects the group, $parent.$index the task row and $index the exit code. For
            // example, group 0, task 1 and code 3 resolve to
            // Groups[0].WindowsScheduledTaskSpecifics[1].ExpectedExitCodes[3].Value.
            container.AddSchemaInContainer(
                "WindowsScheduledTaskFilters",
                "{{$AutoField.this.Groups[$parent.$parent.$index].WindowsScheduledTaskSpecifics[$parent.$index].ExpectedExitCodes[$index].Value}}",
                schema);

            // The caller receives a one-element list wrapping the accordion.
            return new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema>
                {
                    container
                };
        }

        /// <summary>
        /// Builds the layout of one event log row: an Enabled checkbox and four tabs (Basic,
        /// Source, Options, Advanced), all inside an accordion panel headed by the row's name.
        /// </summary>
        private static List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema> RepeatEventLogsListSchema()
        {
            // The outer accordion becomes the only element returned. Its ng-show header adds a
            // disabled icon whenever the row's Enabled is false.
            var containerTab = new SchemaContainers(ContainerType.accordion);
            // The tab strip holds the four event log tabs. As with ping, it is listed in schema
            // before the tabs are added, so their contents reach the list through this same
            // container object.
            var containerUl = new SchemaContainers(ContainerType.tab);

            // The Enabled checkbox comes first, then the tab strip. Tabs appear in the order they
            // are added below: Basic, Source, Options, Advanced.
            var schema = new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema>
                {
                    new SchemaInput(
                        "Enabled",
                        FieldType.checkbox,
                        "Enable Event Log Monitoring for this configuration",
                        "When checked, Monitoring is enabled. Otherwise, it is disabled."),

                    // Tabs
                    containerUl
                };

            // Event Log Tab
            containerUl.AddSchemaInContainer(
                "eventLogBasicTab",
                "<span><i class=\"fa fa-fw fa-gear\" title=\"Basic settings\"></i></span> Basic",
                EventLogBasicTab());

            // Source Tab
            containerUl.AddSchemaInContainer(
                "eventLogSourceTab",
                "<span><i class=\"fa fa-fw fa-filter\" title=\"Basic settings\"></i></span> Source",
                EventLogSourceTab());

            //The Options Tab
            containerUl.AddSchemaInContainer(
                "eventLogOptionsTab",
                "<span><i class=\"fa fa-fw fa-gears\" title=\"Basic settings\"></i></span> Options",
                EventLogOptionsTab());

            //The Time Window Criteria
            containerUl.AddSchemaInContainer(
                "eventLogAdvancedTab",
                "<span><i class=\"fa fa-fw fa-calendar-times\" title=\"Basic settings\"></i></span> Advanced",
                EventLogAdvancedTab());

            // Add the UL that contains all Tabs
            containerTab.AddSchemaInContainer(
                "accordionEventLogs",
                "<span ng-show=\"!$AutoField.this.Groups[$parent.$index].EventLogOptions[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Event Log: {{$AutoField.this.Groups[$parent.$index].EventLogOptions[$index].Name}}", schema);

            // Return the Schema
            return new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema>
                {
                    containerTab
                };
        }
    }
}
