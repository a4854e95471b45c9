/*
 * Builds, as a JSON string, the form schema that a browser-side editor uses to render and validate
 * the monitoring agent's remote configuration for SQL Server, Azure SQL Database and PostgreSQL
 * targets, plus general settings. GetSchema is the public entry point; it asks one private builder
 * per root tab for its schema, and each builder composes inputs, selects, code editors, repeats
 * and tab or accordion containers from smaller builders. Field keys are property paths such as
 * "Job.Enabled", relative to the repeated item they sit in. Titles and visibility rules are
 * client-side expressions that reach the same data through $AutoField.this, using $index and
 * $parent.$index to walk out of nested repeats. Every call builds a fresh object graph; the only
 * state shared between calls is the read-only DisplayName map that GetGeneralTab consults.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Containers;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.MonitoringAgent.Database.Models.Settings;
using Gallerel.MonitoringAgent.Database.Models.Settings.AzureSqlDatabase;
using Gallerel.MonitoringAgent.Database.Models.Settings.PostgreSql;
using Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer;

namespace Gallerel.MonitoringAgent.Database.Helpers
{
    /// <summary>
    /// Static so that the private AddSQLServerGeneralTab and AddSqlStatementsTab extension methods
    /// can live here, since C# only allows extension methods in a non-generic static class.
    /// </summary>
    public static class RemoteConfigJsonHelper
        {
        #region DisplayName replacement

        /// <summary>
        /// Maps each of the three top-level collection keys to the label used in the General tab's
        /// "Enabled" help text. GetGeneralTab indexes it directly, so any propertyName other than
        /// "AzureSqlDatabases", "Connections" or "PostgreSqlDatabases" makes the indexer throw
        /// KeyNotFoundException. An entry is needed here before the general tab can serve another
        /// target type.
        /// </summary>
        private static readonly Dictionary<string, string> DisplayName = new()
        {
            {
                "AzureSqlDatabases", "Azure SQL Database"
            },

            {
                "Connections", "SQL Server"
            },

            {
                "PostgreSqlDatabases", "PostgreSQL"
            }
        };

        #endregion

        #region Get Schema (JSON)

        /// <summary>
        /// Assembles the root container and serializes it with Newtonsoft.Json. Each call rebuilds
        /// the whole tree, so a change to any builder shows up in the next call's output with no
        /// cached copy involved.
        /// </summary>
        public static string GetSchema()
        {
            // The root starts with an empty schema list that AddSchema fills below, plus a values
            // object serialized alongside it. The select fields further down take their options
            // from $AutoField.values lists such as ExecuteCommands, DayOfWeek, SizeEvaluationType
            // and CultureInfoList.
            var schemaContainer = new AutoFieldsContainer
            {
                schema = [],
                values = new SqlStaticValues()
            };

            // A single tab set sits at root level. Each collection tab's title shows the item
            // count through a {{...length}} binding, so with two configured SQL Server connections
            // the first title reads "SQL Servers (2)".
            var tabsSchemaContainers = new SchemaContainers(ContainerType.tab);

            // Tabs
            tabsSchemaContainers.AddSchemaInContainer("tabSQLServer", "SQL Servers ({{$AutoField.this.Connections.length}})",
                GetSqlDatabasConfigurations());

            // Same pattern as the SQL Server tab: the count binding must name the same collection
            // key that the repeat inside the tab uses, here "AzureSqlDatabases".
            tabsSchemaContainers.AddSchemaInContainer("tabAzureSQLDatabases",
                "Azure SQL Databases ({{$AutoField.this.AzureSqlDatabases.length}})", GetAzureSqlDatabaseConfigurations());

            // The count binding names "PostgreSqlDatabases", the key GetPostgreSqlConfigurations
            // gives its repeat.
            tabsSchemaContainers.AddSchemaInContainer("tabPostgreSQL",
                "PostgreSQL ({{$AutoField.this.PostgreSqlDatabases.length}})", GetPostgreSqlConfigurations());

            // Unlike the negated ng-show markers elsewhere, this icon appears while Debug is true,
            // so the Settings tab title flags that debug logging is on.
            tabsSchemaContainers.AddSchemaInContainer("tabSettings",
                "<span ng-show=\"$AutoField.this.Debug\"><i class=\"far fa-fw fa-bug text-warning\" title=\"Disabled\"></i></span> Settings",
                GetSettings());

            // Add Tabs
            schemaContainer.AddSchema(tabsSchemaContainers);

            // Return JSON
            return JsonConvert.SerializeObject(schemaContainer);
        }

        #endregion

        #region SQL Server (Database)

        /// <summary>
        /// Top-level repeat over the "Connections" collection. The fourth argument is the per-item
        /// schema, and the last is the SqlServerSettings.DefaultSettings() result, the slot that
        /// every repeat in this class fills with a default-settings object.
        /// </summary>
        private static ISchema GetSqlDatabasConfigurations()
        {
            return new SchemaRepeat("Connections", "SQL Server configurations",
                "List of SQL Server instances to include in the Monitoring", RepeatSqlDatabasesSchema(), SqlServerSettings.DefaultSettings());
        }

        /// <summary>
        /// Describes one SQL Server connection as an accordion whose body is a tab set: General,
        /// Advanced, Backups, Jobs, Size checks, SSIS and SQL Statements, added in that sequence.
        /// The repeat in GetSqlDatabasConfigurations renders this per item, which is why the titles
        /// index Connections with $index. The key "Connections" passed to the shared General and
        /// SQL Statements helpers has to equal the repeat key, because those helpers splice it into
        /// binding paths and into the DisplayName lookup.
        /// </summary>
        private static List<ISchema> RepeatSqlDatabasesSchema()
        {
            var schemasInShieldsList = new List<ISchema>();
            var containersInShieldsList = new SchemaContainers(ContainerType.tab);

            // General comes first. The key yields the id "tabConnectionsGeneral", selects the SQL
            // Server sample connection string and picks the DisplayName label "SQL Server".
            containersInShieldsList.AddSQLServerGeneralTab("Connections");

            // Specific tabs for Monitoring - SQL Server Database
            containersInShieldsList.AddSchemaInContainer("tabAdvanced", "<span><i class=\"far fa-fw fa-gears\"></i></span> Advanced",
                GetAdvancedTab());

            // Each feature tab title pairs a red ban icon, shown while that feature's Enabled flag
            // is false, with a count of its specific entries. For example, with Backup.Enabled
            // unchecked and three specific backups, the title shows the icon and "Backups (3)".
            containersInShieldsList.AddSchemaInContainer("tabBackups",
                "<span ng-show=\"!$AutoField.this.Connections[$index].Backup.Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span><span><i class=\"far fa-fw fa-archive\"></i></span>  Backups ({{$AutoField.this.Connections[$index].Backup.SpecificBackups.length}})",
                GetBackup());

            containersInShieldsList.AddSchemaInContainer("tabJobs",
                "<span ng-show=\"!$AutoField.this.Connections[$index].Job.Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span><span><i class=\"far fa-fw fa-calendar-alt\"></i></span>  Jobs ({{$AutoField.this.Connections[$index].Job.SpecificJobs.length}})",
                GetSQLJobs());

            containersInShieldsList.AddSchemaInContainer("tabSizeChecks",
                "<span ng-show=\"!$AutoField.this.Connections[$index].SizeCheck.Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span><span><i class=\"far fa-fw fa-arrow-up-from-ground-water\"></i></span> Size checks ({{$AutoField.this.Connections[$index].SizeCheck.SpecificSizeChecks.length}})",
                GetSizeCheck());

            containersInShieldsList.AddSchemaInContainer("tabSSIS",
                "<span ng-show=\"!$AutoField.this.Connections[$index].SSIS.Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span><span><i class=\"far fa-fw fa-table\"></i></span> SSIS ({{$AutoField.this.Connections[$index].SSIS.SSISProjects.length}})",
                GetSSIS());

            // Added last, so SQL Statements is the final tab. The helper builds the id
            // "tabConnectionsSqlStatements" and the binding
            // $AutoField.this.Connections[$index].SqlStatements.length.
            containersInShieldsList.AddSqlStatementsTab("Connections");

            // Create Repeat
            schemasInShieldsList.Add(containersInShieldsList);

            // The tab set is wrapped in a one-entry list so it can become the body of the
            // accordion. The accordion header shows the connection's Name, plus a ban icon while
            // the connection's Enabled flag is false.
            var containersInConfigurations = new SchemaContainers(ContainerType.accordion);

            containersInConfigurations.AddSchemaInContainer("accordionServer",
                "<span ng-show=\"!$AutoField.this.Connections[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> SQL Server Instance: {{$AutoField.this.Connections[$index].Name}}",
                schemasInShieldsList);

            // Retur List containing Tabs
            return
            [
                containersInConfigurations
            ];
        }

        /// <summary>
        /// Concatenates the agent checkbox and the blocking inputs into one list for the Advanced
        /// tab. GetSqlServerAgent returns a new list on each call, so the AddRange here alters no
        /// list held by any other caller.
        /// </summary>
        private static List<ISchema> GetAdvancedTab()
        {
            var schemasList = GetSqlServerAgent();
            schemasList.AddRange(GetSqlServerBlockingThreshold());

            return schemasList;
        }

        /// <summary>
        /// A single checkbox; SQL Agent monitoring has no thresholds of its own in this form.
        /// </summary>
        private static List<ISchema> GetSqlServerAgent()
        {
            var advancedTabSchemasList = new List<ISchema>
            {
                new SchemaInput("Agent.Enabled", FieldType.checkbox, "SQL Agent - Enabled",
                    "When checked, monitoring for Agent is enabled")
            };

            return advancedTabSchemasList;
        }

        /// <summary>
        /// Both blocking thresholds are number inputs tied to the Lock.Enabled checkbox with bounds
        /// int.MaxValue and 0, so a negative duration falls outside the range. Both values are in
        /// seconds, per their help text.
        /// </summary>
        private static List<ISchema> GetSqlServerBlockingThreshold()
        {
            var advancedTabSchemasList = new List<ISchema>
            {
                new SchemaInput("Lock.Enabled", FieldType.checkbox, "SQL Blocking - Enabled",
                    "When checked, monitoring for Blocking is enabled"),

                new SchemaInputAttrMsgs("Lock.DurationWarning", FieldType.number, "SQL Blocking - Duration Warning",
                    "The longest allowed duration for SQL Blocking in seconds before Warning arise",
                    new AttrShowRequiredMaxMinOnCheckbox("Lock.Enabled", int.MaxValue, 0),
                    new MessageRequired { Required = "Duration Warning" }
                ),

                new SchemaInputAttrMsgs("Lock.DurationError", FieldType.number, "SQL Blocking - Duration Error",
                    "The longest allowed duration for SQL Blocking in seconds before Error arise",
                    new AttrShowRequiredMaxMinOnCheckbox("Lock.Enabled", int.MaxValue, 0),
                    new MessageRequired { Required = "Duration Error" }
                )
            };

            return advancedTabSchemasList;
        }

        #endregion

        #region SQL Jobs

        /// <summary>
        /// Returns two siblings: the Job.Enabled checkbox and a tab set holding the global
        /// thresholds and the specific-jobs repeat. The checkbox sits outside the tabs, and the
        /// global inputs attach to it by key through AttrShowRequiredOnCheckbox and
        /// AttrShowRequiredMaxMinOnCheckbox.
        /// </summary>
        private static List<ISchema> GetSQLJobs()
        {
            var containersInTabSQLJobs = new SchemaContainers(ContainerType.tab);

            // The warning and error time spans are text fields in days.hours:minutes:seconds form,
            // where 7.12:30:59 means 7 days, 12 hours, 30 minutes and 59 seconds. Their attribute
            // is the required-on-checkbox one, with no range. The duration bounds go down to -1,
            // so the value the help text says disables the check falls inside the range.
            var schemaList = new List<ISchema>
            {
                new SchemaInputAttrMsgs(
                    "Job.WarningTimeSpan",
                    FieldType.text,
                    "Warning Time Span",
                    "The longest allowed period since the last run (Format days.hours:minutes:seconds e.g 7.12:30:59)",
                    new AttrShowRequiredOnCheckbox("Job.Enabled"),
                    new MessageRequired { Required = "Warning Time Span" }
                ),

                new SchemaInputAttrMsgs(
                    "Job.ErrorTimeSpan",
                    FieldType.text,
                    "Error Time Span",
                    "The longest allowed period since the last run (Format days.hours:minutes:seconds e.g 7.12:30:59)",
                    new AttrShowRequiredOnCheckbox("Job.Enabled"),
                    new MessageRequired { Required = "Error Time Span" }
                ),

                new SchemaInputAttrMsgs("Job.DurationWarning", FieldType.number, "Duration Warning",
                    "The longest allowed duration for SQL Job in seconds (set value -1 to disable this check)",
                    new AttrShowRequiredMaxMinOnCheckbox("Job.Enabled", int.MaxValue, -1),
                    new MessageRequired { Required = "Duration Warning" }
                ),

                new SchemaInputAttrMsgs("Job.DurationError", FieldType.number, "Duration Error",
                    "The longest allowed duration for SQL Job in seconds (set value -1 to disable this check)",
                    new AttrShowRequiredMaxMinOnCheckbox("Job.Enabled", int.MaxValue, -1),
                    new MessageRequired { Required = "Duration Error" }
                ),

                new SchemaInput("Job.Description", FieldType.textarea, "Description",
                    "User friendly description for resource")
            };

            // The Global tab holds the thresholds and description that apply to the connection's
            // jobs as a whole.
            containersInTabSQLJobs.AddSchemaInContainer("tabSQLJobs", "<i class=\"far fa-fw fa-globe\"></i></span> Global", schemaList);

            // A repeat nested inside each connection. Its key "Job.SpecificJobs" is relative to
            // the connection item, matching the Jobs tab count binding
            // Connections[$index].Job.SpecificJobs.length.
            var specificJobsRepeat = new SchemaRepeat("Job.SpecificJobs", "Specific SQL Jobs",
                "List of SQL Jobs with specific settings", RepeatSpecificJobsSchema(), SqlServerSpecificJob.DefaultSettings());

            // The Specific tab receives the repeat itself rather than a list, the same way
            // GetSchema passes single repeats to the root tabs.
            containersInTabSQLJobs.AddSchemaInContainer("tabSQLJobsSpecific", "<i class=\"far fa-fw fa-map-pin\"></i></span> Specific",
                specificJobsRepeat);

            // Return Tabs
            return
            [
                new SchemaInputAttrMsgs("Job.Enabled", FieldType.checkbox, "Enable SQL Jobs Monitoring",
            "When checked, the SQL Jobs Monitoring is enabled, otherwise it is not"),

                containersInTabSQLJobs
            ];
        }

        /// <summary>
        /// Per-job form, wrapped in an accordion titled with the job's name. It renders inside the
        /// Connections repeat, so the title binding uses $parent.$index for the connection and
        /// $index for the job. For example, the second job of the first connection resolves to
        /// Connections[0].Job.SpecificJobs[1].JobName.
        /// </summary>
        private static List<ISchema> RepeatSpecificJobsSchema()
        {
            // JobName is always required. The retry count, time spans and durations key off this
            // item's own ExpectedState checkbox rather than Job.Enabled. NumberOfAllowedFails is
            // bounded from -1 to 100, while the durations reach int.MaxValue with the same -1
            // floor. LastClearDateTimeUTC takes the show-only attribute instead of the
            // show-and-required variant its neighbours use.
            var repeatSpecificJobsList = new List<ISchema>
            {
                new SchemaInputAttrMsgs("JobName", FieldType.text, "Job Name", "The name of the specific job",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Job Name is required" }
                ),

                new SchemaInput("ExpectedState", FieldType.checkbox, "Expected State is Enabled",
                    "When checked, the SQL Job is expected to be enabled, otherwise, disabled"),

                new SchemaInputAttrMsgs("NumberOfAllowedFails", FieldType.number, "Number of retries",
                    "Use this feature to suppress occasional errors. Enter the maximum number of consecutive fails before raising the alert",
                    new AttrShowRequiredMaxMinOnCheckbox("ExpectedState", 100, -1),
                    new MessageRequired { Required = "Number of retries" }
                ),

                new SchemaInputAttrMsgs("LastClearDateTimeUTC", FieldType.text, "Last Clear DateTime (UTC)", "",
                    new AttributeShowOnCheckbox("ExpectedState"),
                    new MessageRequired { Required = "Last Clear DateTime (UTC)" }
                ),

                new SchemaInputAttrMsgs("WarningTimeSpan", FieldType.text, "Warning Time Span",
                    "The longest allowed period since the last run (Format days.hours:minutes:seconds e.g 7.12:30:59)",
                    new AttrShowRequiredOnCheckbox("ExpectedState"),
                    new MessageRequired { Required = "Warning Time Span" }
                ),

                new SchemaInputAttrMsgs("ErrorTimeSpan", FieldType.text, "Error Time Span",
                    "The longest allowed period since the last run (Format days.hours:minutes:seconds e.g 7.12:30:59)",
                    new AttrShowRequiredOnCheckbox("ExpectedState"),
                    new MessageRequired { Required = "Error Time Span" }
                ),

                new SchemaInputAttrMsgs("DurationWarning", FieldType.number, "Duration Warning",
                    "The longest allowed duration for SQL Job in seconds (set value -1 to disable this check)",
                    new AttrShowRequiredMaxMinOnCheckbox("ExpectedState", int.MaxValue, -1),
                    new MessageRequired { Required = "Duration Warning" }
                ),

                new SchemaInputAttrMsgs("DurationError", FieldType.number, "Duration Error",
                    "The longest allowed duration for SQL Job in seconds (set value -1 to disable this check)",
                    new AttrShowRequiredMaxMinOnCheckbox("ExpectedState", int.MaxValue, -1),
                    new MessageRequired { Required = "Duration Error" }
                ),

                new SchemaInput("Description", FieldType.textarea, "Description",
                    "User friendly description for resource")
            };

            // A single accordion, so each repeated job collapses under its own header.
            var containersInRepeatSpecificJobs = new SchemaContainers(ContainerType.accordion);

            containersInRepeatSpecificJobs.AddSchemaInContainer("accordionsSpecificJobs",
                "Job: {{$AutoField.this.Connections[$parent.$index].Job.SpecificJobs[$index].JobName}}", repeatSpecificJobsList);

            return
            [
                containersInRepeatSpecificJobs
            ];
        }

        #endregion

        #region Size Checks

        /// <summary>
        /// Size Checks tab body: the enable checkbox, the four global thresholds, then the repeat
        /// of per-database overrides, all in one flat list with no inner tabs.
        /// </summary>
        private static List<ISchema> GetSizeCheck()
        {
            var schemaList = new List<ISchema>
            {
                new SchemaInputAttrMsgs("SizeCheck.Enabled", FieldType.checkbox, "Enable Database Size Check Monitoring",
                    "When checked, Monitor the size of databases")
            };

            // Passing "SizeCheck." as the prefix yields keys such as "SizeCheck.WarningSizeMB".
            // The trailing dot matters because GetSizeBase concatenates prefix and name with
            // nothing between them.
            schemaList.AddRange(GetSizeBase("SizeCheck."));

            // Unlike the other repeats, this one builds its last argument inline: an empty name
            // and description, with all four size limits at 0.
            var specificSizeChecksRepeat =
                new SchemaRepeat(
                    "SizeCheck.SpecificSizeChecks",
                    "Specific size check configurations",
                    "List of databases with specific size check configurations",
                    RepeatSpecificSizeChecksSchema(),
                    new SqlServerSpecificSizeCheck()
                    {
                        DatabaseName = string.Empty,
                        Description = string.Empty,
                        ErrorSizeMB = 0,
                        WarningSizeMB = 0,
                        TransactionLogErrorSizeMB = 0,
                        TransactionLogWarningSizeMB = 0,
                    }
                );

            // The repeat goes last, below the four global thresholds.
            schemaList.Add(specificSizeChecksRepeat);

            return schemaList;
        }

        /// <summary>
        /// Per-database size form: a required DatabaseName and a description, then the same four
        /// thresholds as the global section with no prefix, so the keys sit directly on the
        /// repeated item.
        /// </summary>
        private static List<ISchema> RepeatSpecificSizeChecksSchema()
        {
            var RepeatSpecificSizeChecksList = new List<ISchema>
            {
                new SchemaInputAttrMsgs("DatabaseName", FieldType.text, "Database Name", "The name of the specific database",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Database Name is required" }
                ),

                new SchemaInput("Description", FieldType.textarea, "Description",
                    "User friendly description for resource")
            };

            // An empty prefix gives bare keys such as "WarningSizeMB", matching the
            // SqlServerSpecificSizeCheck properties set in the inline default above.
            RepeatSpecificSizeChecksList.AddRange(GetSizeBase(string.Empty));

            var containersInRepeat = new SchemaContainers(ContainerType.accordion);

            // The header resolves through the outer connection index and the inner check index.
            // For the third override of the first connection that is
            // Connections[0].SizeCheck.SpecificSizeChecks[2].DatabaseName.
            containersInRepeat.AddSchemaInContainer("accordionsSpecificSizeChecks",
                "Size Check: {{$AutoField.this.Connections[$parent.$index].SizeCheck.SpecificSizeChecks[$index].DatabaseName}}", RepeatSpecificSizeChecksList);

            return [containersInRepeat];
        }

        /// <summary>
        /// Shared by the global and per-database size sections; the caller's prefix is prepended to
        /// each key. All four inputs are unconditionally required with a range of 0 to
        /// int.MaxValue, whereas the blocking and job thresholds are tied to a checkbox.
        /// </summary>
        private static List<ISchema> GetSizeBase(string propertyName)
        {
            return
            [
                new SchemaInputAttrMsgs($"{propertyName}WarningSizeMB", FieldType.number, "Warning Size", "The size in MB of the database to trigger a Warning alert",
                    new AttributeRequiredMaxMin { Required = true, Max = int.MaxValue, Min = 0 },
                    new MessageRequired { Required = "Warning Size" }
                ),

                new SchemaInputAttrMsgs($"{propertyName}ErrorSizeMB", FieldType.number, "Error Size", "The size in MB of the database to trigger an Error alert",
                    new AttributeRequiredMaxMin { Required = true, Max = int.MaxValue, Min = 0 },
                    new MessageRequired { Required = "Error Size" }
                ),

                new SchemaInputAttrMsgs($"{propertyName}TransactionLogWarningSizeMB", FieldType.number, "Warning Size for Transaction Log", "The size in MB of the transaction log to trigger a Warning alert",
                    new AttributeRequiredMaxMin { Required = true, Max = int.MaxValue, Min = 0 },
                    new MessageRequired { Required = "Warning Size for Transaction Log" }
                ),

                new SchemaInputAttrMsgs($"{propertyName}TransactionLogErrorSizeMB", FieldType.number, "Error Size for Transaction Log", "The size in MB of the transaction log to trigger an Error alert",
                    new AttributeRequiredMaxMin { Required = true, Max = int.MaxValue, Min = 0 },
                    new MessageRequired { Required = "Error Size for Transaction Log" }
                ),
            ];
        }

        #endregion

        #region SSIS

        /// <summary>
        /// SSIS tab body: an enable checkbox, a description and a repeat of SSISProject entries.
        /// The repeat title embeds a count binding through Connections[$index], which resolves
        /// because this list renders inside the connection repeat.
        /// </summary>
        private static List<ISchema> GetSSIS()
        {
            var SSISList = new List<ISchema>
            {
                new SchemaInput("SSIS.Enabled", FieldType.checkbox, "Enable SSIS Monitoring", "When checked, SSIS Monitoring is enabled, otherwise it is not"),

                new SchemaInput("SSIS.Description", FieldType.textarea, "Description", "User friendly description for resource")
            };

            var specificSSISProjectHistory =
                new SchemaRepeat(
                    "SSIS.SSISProjects",
                    "Specific SSIS Projects ({{$AutoField.this.Connections[$index].SSIS.SSISProjects.length}})",
                    "List of SSIS Projects with specific configurations",
                    RepeatSSISProjectSchema(),
                    SSISProject.DefaultSettings());

            // Appended after the description, so the project list follows the global SSIS fields.
            SSISList.Add(specificSSISProjectHistory);

            return SSISList;
        }

        /// <summary>
        /// Per-project form, placed in a tab set with a single "Configuration" tab and then wrapped
        /// in an accordion. FolderName and ProjectName are required; Enabled, Description and
        /// ClearDateTime are not. The header reads "Project: Folder/Project", for example "Project:
        /// Finance/Loads", with a ban icon while the project's Enabled flag is false.
        /// </summary>
        private static List<ISchema> RepeatSSISProjectSchema()
        {
            var TabsContainer = new SchemaContainers(ContainerType.tab);

            var RepeatSpecificSSISProjectHistoryList =
                new List<ISchema>
                {
                    new SchemaInput("Enabled", FieldType.checkbox, "Enable monitoring of specific SSIS Project",
                        "Enabled when checked"),

                    new SchemaInputAttrMsgs("FolderName", FieldType.text, "SSIS Folder Name", "The name of the Specific SSIS Folder",
                        new AttributeRequired { Required = true },
                        new MessageRequired { Required = "SSIS Folder Name is required" }
                    ),

                    new SchemaInputAttrMsgs("ProjectName", FieldType.text, "SSIS Project Name", "The name of the specific SSIS Project",
                        new AttributeRequired { Required = true },
                        new MessageRequired { Required = "SSIS Project Name is required" }
                    ),

                    new SchemaInput("Description", FieldType.textarea, "Description",
                        "User friendly description for resource"),

                    new SchemaInput("ClearDateTime", FieldType.text, "Clear Date Time",
                        "Clear/Ignore all warning(s) and errors(s) that occurred before this time, events with an older date time will not be evaluated/displayed")
                };

            TabsContainer.AddSchemaInContainer("tabView", "Configuration", RepeatSpecificSSISProjectHistoryList);

            var containersInRepeat = new SchemaContainers(ContainerType.accordion);

            containersInRepeat.AddSchemaInContainer("accordionsSSISProject",
                "<span ng-show=\"!$AutoField.this.Connections[$parent.$index].SSIS.SSISProjects[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Project: {{$AutoField.this.Connections[$parent.$index].SSIS.SSISProjects[$index].FolderName}}/{{$AutoField.this.Connections[$parent.$index].SSIS.SSISProjects[$index].ProjectName}}", TabsContainer);

            return
            [
                containersInRepeat
            ];
        }

        #endregion

        #region Tabs

        /// <summary>
        /// Builds the form for one partial interval under an SSIS project's
        /// TimeConfiguration.Intervals, three repeats deep, so its bindings walk
        /// $parent.$parent.$index for the connection, $parent.$index for the project and $index for
        /// the interval. The Type select decides which inputs apply: FloatingTimeSpan for Type 1 or
        /// 2, the days-of-week accordion for Type 2, and the start and end day selects for Type 0
        /// or 1. The select binds numbers, because key*1 turns each option's object key from a
        /// string into a number.
        /// </summary>
        private static List<ISchema> RepeatPartialIntervalsSchema()
        {
            // Enabled and DisplayName are plain per-interval fields. DisplayName is required and
            // feeds the accordion header built at the end of this method.
            var repeatSpecificSizeChecksList = new List<ISchema>
            {
                new SchemaInputAttrMsgs("Enabled", FieldType.checkbox, "Enable partial interval for evaluation of the SSIS Project", "Enabled when checked"),
                new SchemaInputAttrMsgs("DisplayName", FieldType.text, "Display Name", "Display Name for the partial interval",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Display name is required" }
                ),
                new SchemaSelect("Type", "Partial interval type", "Choose the type of evaluation for this partial interval", "(key*1) as value for (key,value) in $AutoField.values.PartialIntervalType"),
                new SchemaInputAttrMsgs("FloatingTimeSpan", FieldType.text, "Floating interval (timespan)",
                    "Determines how far back in time to perform the evaluation. (Format days.hours:minutes:seconds e.g 7.12:30:59)",
                    new AttributeIfOnSelect("Type", "1", "2"),
                    new MessageRequired { Required = "Security Name is required" }
                )
            };

            var containersInRepeat = new SchemaContainers(ContainerType.accordion);

            // The days accordion is constructed directly, with its own select condition (Type
            // "2"), rather than through AddSchemaInContainer, so that it can carry that condition.
            // Its header concatenates the checked days in a fixed order; with Monday and Friday
            // checked it reads "Days: Monday, Friday, ".
            var accordionDaysOfWeek = new SchemaAccordionAttrIfOnSelect("accordionDaysOfWeek",
                "Days: {{($AutoField.this.Connections[$parent.$parent.$index].SSIS.SSISProjects[$parent.$index].TimeConfiguration.Intervals[$index].DaysOfWeek.Monday?'Monday, ':'') + ($AutoField.this.Connections[$parent.$parent.$index].SSIS.SSISProjects[$parent.$index].TimeConfiguration.Intervals[$index].DaysOfWeek.Tuesday?'Tuesday, ':'') + ($AutoField.this.Connections[$parent.$parent.$index].SSIS.SSISProjects[$parent.$index].TimeConfiguration.Intervals[$index].DaysOfWeek.Wednesday?'Wednesday, ':'') + ($AutoField.this.Connections[$parent.$parent.$index].SSIS.SSISProjects[$parent.$index].TimeConfiguration.Intervals[$index].DaysOfWeek.Thursday?'Thursday, ':'') + ($AutoField.this.Connections[$parent.$parent.$index].SSIS.SSISProjects[$parent.$index].TimeConfiguration.Intervals[$index].DaysOfWeek.Friday?'Friday, ':'') + ($AutoField.this.Connections[$parent.$parent.$index].SSIS.SSISProjects[$parent.$index].TimeConfiguration.Intervals[$index].DaysOfWeek.Saturday?'Saturday, ':'') + ($AutoField.this.Connections[$parent.$parent.$index].SSIS.SSISProjects[$parent.$index].TimeConfiguration.Intervals[$index].DaysOfWeek.Sunday?'Sunday':'')}}",
                "Type", "2");

            // All seven day keys live under DaysOfWeek on the interval item, the same paths the
            // accordion header above reads.
            List<ISchema> dayOfWeekSchema =
            [
                new SchemaInputAttrMsgs("DaysOfWeek.Monday", FieldType.checkbox, "Monday", "When checked evaluation is performed for Mondays", new AttributeShowOnSelect("Type", "2")),

                new SchemaInputAttrMsgs("DaysOfWeek.Tuesday", FieldType.checkbox, "Tuesday", "When checked evaluation is performed for Tuesdays", new AttributeShowOnSelect("Type", "2")),

                new SchemaInputAttrMsgs("DaysOfWeek.Wednesday", FieldType.checkbox, "Wednesday", "When checked evaluation is performed for Wednesdays", new AttributeShowOnSelect("Type", "2")),

                new SchemaInputAttrMsgs("DaysOfWeek.Thursday", FieldType.checkbox, "Thursday", "When checked evaluation is performed for Thursdays", new AttributeShowOnSelect("Type", "2")),

                new SchemaInputAttrMsgs("DaysOfWeek.Friday", FieldType.checkbox, "Friday", "When checked evaluation is performed for Fridays", new AttributeShowOnSelect("Type", "2")),

                new SchemaInputAttrMsgs("DaysOfWeek.Saturday", FieldType.checkbox, "Saturday", "When checked evaluation is performed for Saturdays", new AttributeShowOnSelect("Type", "2")),

                new SchemaInputAttrMsgs("DaysOfWeek.Sunday", FieldType.checkbox, "Sunday", "When checked evaluation is performed for Sundays", new AttributeShowOnSelect("Type", "2"))
            ];

            // The fields are appended to the accordion's schema after construction. Each checkbox
            // repeats the Type "2" condition of the accordion around it.
            accordionDaysOfWeek.schema.AddRange(dayOfWeekSchema);

            // The prebuilt accordion goes straight into the containers list. The whole accordion
            // set is then appended to the interval's fields, so it comes after FloatingTimeSpan.
            containersInRepeat.containers.Add(accordionDaysOfWeek);

            repeatSpecificSizeChecksList.Add(containersInRepeat);

            // The start day select lists $AutoField.values.DayOfWeek with numeric keys and applies
            // only for Type 0 or 1. The time input that follows carries Required = false.
            repeatSpecificSizeChecksList.Add(new SchemaSelect("Start.DayOfWeek", "Start day", "Choose start day for interval", "(key*1) as value for (key,value) in $AutoField.values.DayOfWeek") { attr = new AttributeIfOnSelect("Type", "0", "1") });
            repeatSpecificSizeChecksList.Add(new SchemaInputAttrMsgs("Start.Time", FieldType.text, "Start time", "Time of day",
                    new AttributeRequired { Required = false },
                    new MessageRequired { Required = "Warning log text is required" }
                )
            );
            // The end day select mirrors the start day: the same DayOfWeek options and the same
            // Type 0 or 1 condition.
            repeatSpecificSizeChecksList.Add(new SchemaSelect("End.DayOfWeek", "End day", "Choose end day for interval", "(key*1) as value for (key,value) in $AutoField.values.DayOfWeek") { attr = new AttributeIfOnSelect("Type", "0", "1") });
            repeatSpecificSizeChecksList.Add(new SchemaInputAttrMsgs("End.Time", FieldType.text, "End time", "Time of day",
                    new AttributeRequired { Required = false },
                    new MessageRequired { Required = "Warning log text is required" }
                )
            );

            // The assembled interval form sits in an accordion. Its header uses DisplayName when
            // that is non-null and non-empty, and otherwise the 1-based position, so an unnamed
            // third interval reads "Partial Interval: #3".
            var repeatContainersInAccordion = new SchemaContainers(ContainerType.accordion);

            repeatContainersInAccordion.AddSchemaInContainer("accordionInterval",
                "<span ng-show=\"!$AutoField.this.Connections[$parent.$parent.$index].SSIS.SSISProjects[$parent.$index].TimeConfiguration.Intervals[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Partial Interval: {{$AutoField.this.Connections[$parent.$parent.$index].SSIS.SSISProjects[$parent.$index].TimeConfiguration.Intervals[$index].DisplayName!=null&&$AutoField.this.Connections[$parent.$parent.$index].SSIS.SSISProjects[$parent.$index].TimeConfiguration.Intervals[$index].DisplayName.length>0?$AutoField.this.Connections[$parent.$parent.$index].SSIS.SSISProjects[$parent.$index].TimeConfiguration.Intervals[$index].DisplayName:('#' + ($index + 1))}}", repeatSpecificSizeChecksList);

            // Return tabs
            return
            [
                repeatContainersInAccordion
            ];
        }

        #endregion

        #region SQL Statements

        /// <summary>
        /// Extension on a tab set that appends the SQL Statements tab for any top-level collection.
        /// In an interpolated string each {{ emits one brace, so {{{{ ... }}}} leaves the double
        /// braces of the client binding intact. For "PostgreSqlDatabases" the title ends
        /// "({{$AutoField.this.PostgreSqlDatabases[$index].SqlStatements.length}})" and the id is
        /// "tabPostgreSqlDatabasesSqlStatements".
        /// </summary>
        private static void AddSqlStatementsTab(this SchemaContainers tabs, string propertyName)
        {
            tabs.AddSchemaInContainer($"tab{propertyName}SqlStatements",
                $"<span><i class=\"far fa-fw fa-code\"></i></span> SQL Statements ({{{{$AutoField.this.{propertyName}[$index].SqlStatements.length}}}})",
                GetSqlStatementsTab(propertyName));
        }

        /// <summary>
        /// A repeat keyed "SqlStatements", relative to the database item, with
        /// SqlStatement.DefaultSettings() as its default-settings object.
        /// </summary>
        private static ISchema GetSqlStatementsTab(string propertyName)
        {
            return new SchemaRepeat("SqlStatements", "SQL Statement configurations",
                "List of custom SQL statements to monitor with an optional list of useful scripts to facilitate additional operations for end-users", RepeatSqlStatementsSchema(propertyName), SqlStatement.DefaultSettings());
        }

        /// <summary>
        /// Authentication tab: a connection string input for every target type, plus a domain user
        /// and password only when propertyName is exactly "Connections". All three inputs carry
        /// AttributeRequired with Required = false.
        /// </summary>
        private static List<ISchema> GetSqlStatementAuthenticationTab(string propertyName)
        {
            List<ISchema> SSISList =
           [
               new SchemaInputAttrMsgs("ConnectionString", FieldType.password, "Connection String", "The connection string in use for this SQL Statement.", new AttributeRequired { Required = false },
                   new MessageRequired { Required = "You must enter a connection string for the SQL statement" })
           ];

            // string.Equals(string) compares ordinally and case-sensitively, so "connections" or
            // any other key gets only the connection string.
            if (propertyName.Equals("Connections"))
            {
                // The escaped backslash in the C# literal puts a single backslash in the shown
                // text, giving the DOMAIN\User form.
                SSISList.Add(new SchemaInputAttrMsgs("UserName", FieldType.text, "Domain User", "The name of the Windows user account. Format: DOMAIN\\User",
                    new AttributeRequired { Required = false },
                    new MessageRequired { Required = "DOMAIN\\User is required" }));

                SSISList.Add(new SchemaInputAttrMsgs("Password", FieldType.password, "Password", "The password for the provided domain user",
                    new AttributeRequired { Required = false },
                    new MessageRequired { Required = "Password is required" }));
            }

            return SSISList;
        }

        /// <summary>
        /// Per-statement tab set: General, Monitoring Statement, User Action Scripts and
        /// Authentication, wrapped in an accordion titled with the statement's DisplayName. Tab ids
        /// include propertyName, for example "tabAzureSqlDatabasesSqlStatementGeneral", so the
        /// three target types never produce the same id.
        /// </summary>
        private static List<ISchema> RepeatSqlStatementsSchema(string propertyName)
        {
            var containersInRepeatSqlStatementsList = new SchemaContainers(ContainerType.tab);

            containersInRepeatSqlStatementsList.AddSchemaInContainer($"tab{propertyName}SqlStatementGeneral", "<i class=\"far fa-fw fa-gear\"></i> General",
                GetSqlStatmentGeneralTab());

            containersInRepeatSqlStatementsList.AddSchemaInContainer($"tab{propertyName}SqlStatementMonitoring", "<i class=\"far fa-fw fa-traffic-light-stop\"></i> Monitoring Statement",
               GetSqlStatmentMonitoringStatementTab());

            // The script count goes through $parent.$index for the database and $index for the
            // statement, because these tabs render inside the SqlStatements repeat.
            containersInRepeatSqlStatementsList.AddSchemaInContainer($"tab{propertyName}SqlStatementUserActionScripts",
                $"<i class=\"far fa-fw fa-user-ninja\"></i> User Action Scripts ({{{{$AutoField.this.{propertyName}[$parent.$index].SqlStatements[$index].SqlScripts.length}}}})",
                GetSqlStatmentUserActionScriptsTab(propertyName));

            containersInRepeatSqlStatementsList.AddSchemaInContainer($"tab{propertyName}Authentication", "<i class=\"far fa-fw fa-user-secret\"></i> Authentication",
                 GetSqlStatementAuthenticationTab(propertyName));

            var accordionContainersInTabSqlStatements = new SchemaContainers(ContainerType.accordion);

            // The header shows a ban icon while the statement's Enabled flag is false, followed by
            // its DisplayName.
            accordionContainersInTabSqlStatements.AddSchemaInContainer("accordionsSQLStatements",
                $"<span ng-show=\"!$AutoField.this.{propertyName}[$parent.$index].SqlStatements[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> SQL Statement: {{{{$AutoField.this.{propertyName}[$parent.$index].SqlStatements[$index].DisplayName}}}}",
                containersInRepeatSqlStatementsList);

            return
            [
                accordionContainersInTabSqlStatements
            ];
        }

        /// <summary>
        /// Enabled has no condition. Only DisplayName is required, and it is the value shown in the
        /// statement accordion header.
        /// </summary>
        private static List<ISchema> GetSqlStatmentGeneralTab()
        {
            return
            [
                new SchemaInput("Enabled", FieldType.checkbox, "Enabled", "When checked, this SQL Statement is monitored"),

                new SchemaInputAttrMsgs("DisplayName", FieldType.text,
                    "Display Name",
                    "The user friendly name of this resource as provided to end-users within Monitor Views",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Display Name is required" }),

                new SchemaInput("Description", FieldType.textarea, "Description", "User friendly description for SQL Statement resource")
            ];
        }

        /// <summary>
        /// CommandType options come from $AutoField.values.ExecuteCommands with numeric keys.
        /// ExecuteCommand is edited through SchemaCodemirror with "sql" as its last argument.
        /// </summary>
        private static List<ISchema> GetSqlStatmentMonitoringStatementTab()
        {
            return
            [
                new SchemaSelect("CommandType", "Command Type", "The type of SQL command", "(key*1) as value for (key,value) in $AutoField.values.ExecuteCommands"),

                new SchemaCodemirror("ExecuteCommand", "Execute Command", "The SQL command to execute", "sql")
            ];
        }

        /// <summary>
        /// Repeat of user action scripts under each SQL statement. Its default-settings object is
        /// built inline: Visible true, CommandType Text from System.Data, and an empty name and
        /// command.
        /// </summary>
        private static List<ISchema> GetSqlStatmentUserActionScriptsTab(string propertyName)
        {
            var SqlStatmentUserActionScriptsRepeat = new SchemaRepeat("SqlScripts", "SQL Action Scripts",
                "List of handy SQL Scripts that end-users can execute from this Resource in a Monitor view", GetSqlStatmentUserActionScriptsSchema(propertyName), new SqlActionScript()
                {
                    Visible = true,
                    CommandType = System.Data.CommandType.Text,
                    DisplayName = string.Empty,
                    ExecuteCommand = string.Empty
                });

            return
            [
                SqlStatmentUserActionScriptsRepeat
            ];
        }

        /// <summary>
        /// Each action script is an accordion three repeats deep: the database at
        /// $parent.$parent.$index, the statement at $parent.$index and the script at $index. The
        /// header's ban icon follows Visible, the checkbox labelled "Enabled" in this form.
        /// </summary>
        private static List<ISchema> GetSqlStatmentUserActionScriptsSchema(string propertyName)
        {
            var repeatContainersInAccordion = new SchemaContainers(ContainerType.accordion);

            // Accordion Title 
            string? AccordionTitle =
                $"<span ng-show=\"!$AutoField.this.{propertyName}[$parent.$parent.$index].SqlStatements[$parent.$index].SqlScripts[$index].Visible\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Action: {{{{$AutoField.this.{propertyName}[$parent.$parent.$index].SqlStatements[$parent.$index].SqlScripts[$index].DisplayName}}}}";

            // Create Repeat
            var repeatSpecificSqlActionScriptsList =
                new List<ISchema>
                {
                    new SchemaInput("Visible", FieldType.checkbox, "Enabled", "When checked, this SQL Action Script is visible in the end-user list of executable scripts"),

                    new SchemaInputAttrMsgs("DisplayName", FieldType.text, "Display Name", "The user friendly name of this action script",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Display Name is required" }),

                    new SchemaInput("Description", FieldType.textarea, "Description", "User friendly description for this SQL Action Script"),

                    new SchemaSelect("CommandType", "Command Type", "The type of SQL command", "(key*1) as value for (key,value) in $AutoField.values.ExecuteCommands"),

                    new SchemaCodemirror("ExecuteCommand", "Execute Command", "The SQL command to execute", "sql")
                };

            repeatContainersInAccordion.AddSchemaInContainer("accordionsSqlScripts", AccordionTitle ?? "", repeatSpecificSqlActionScriptsList);

            return
            [
                repeatContainersInAccordion
            ];
        }

        #endregion

        #region PostgreSQL

        /// <summary>
        /// Top-level PostgreSQL repeat keyed "PostgreSqlDatabases", with
        /// PostgreSqlSettings.DefaultSettings().
        /// </summary>
        private static ISchema GetPostgreSqlConfigurations()
        {
            return new SchemaRepeat("PostgreSqlDatabases", "PostgreSQL configurations",
                "List of PostgreSQL instances to include in the Monitoring", RepeatPostgreSQLDatabasesSchema(), PostgreSqlSettings.DefaultSettings());
        }

        /// <summary>
        /// PostgreSQL items get only two tabs, General and SQL Statements, inside an accordion
        /// headed by the item's Name. Because the key isn't "Connections", their SQL statements get
        /// no domain user or password fields.
        /// </summary>
        private static List<ISchema> RepeatPostgreSQLDatabasesSchema()
        {
            var schemasInShieldsList = new List<ISchema>();
            var containersInShieldsList = new SchemaContainers(ContainerType.accordion);
            var containersInTabs = new SchemaContainers(ContainerType.tab);

            // The same General helper as SQL Server, here producing the id
            // "tabPostgreSqlDatabasesGeneral" and the PostgreSQL sample connection string.
            containersInTabs.AddSQLServerGeneralTab("PostgreSqlDatabases");

            containersInTabs.AddSqlStatementsTab("PostgreSqlDatabases");

            schemasInShieldsList.Add(containersInTabs);

            containersInShieldsList.AddSchemaInContainer("accordionServer",
                "<span ng-show=\"!$AutoField.this.PostgreSqlDatabases[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> PostgreSQL: {{$AutoField.this.PostgreSqlDatabases[$index].Name}}",

                schemasInShieldsList);

            return
            [
                containersInShieldsList
            ];
        }

        #endregion

        #region Azure SQL Database

        /// <summary>
        /// Top-level Azure repeat keyed "AzureSqlDatabases", with
        /// AzureSqlDatabaseSettings.DefaultSettings().
        /// </summary>
        private static ISchema GetAzureSqlDatabaseConfigurations()
        {
            return new SchemaRepeat("AzureSqlDatabases", "Azure SQL Database configurations",
                "List of Azure SQL Databases to include in the Monitoring", RepeatAzureSqlDatabasesSchema(), AzureSqlDatabaseSettings.DefaultSettings());
        }

        /// <summary>
        /// Azure items carry three tabs: General, a size check tab specific to Azure, and SQL
        /// Statements. The size tab's ban icon shows while
        /// AzureSqlDatabases[$index].SizeCheck.Enabled is false.
        /// </summary>
        private static List<ISchema> RepeatAzureSqlDatabasesSchema()
        {
            List<ISchema> schemaList = [];

            var containersInTabs = new SchemaContainers(ContainerType.tab);

            // The key produces the id "tabAzureSqlDatabasesGeneral" and the DisplayName label
            // "Azure SQL Database".
            containersInTabs.AddSQLServerGeneralTab("AzureSqlDatabases");

            containersInTabs.AddSchemaInContainer("tabAzureSizeChecksTab", "<span ng-show=\"!$AutoField.this.AzureSqlDatabases[$index].SizeCheck.Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span><i class=\"far fa-fw fa-arrows-alt-h\" title=\"Size check related settings\"></i></span> Size check",
                GetAzureSqlDatabaseSizeCheck());

            containersInTabs.AddSqlStatementsTab("AzureSqlDatabases");

            schemaList.Add(containersInTabs);

            var containersInAccordion = new SchemaContainers(ContainerType.accordion);

            containersInAccordion.AddSchemaInContainer("accordionServer",
                "<span ng-show=\"!$AutoField.this.AzureSqlDatabases[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Azure SQL Database: {{$AutoField.this.AzureSqlDatabases[$index].Name}}",

                schemaList);


            return
            [
                containersInAccordion
            ];
        }

        /// <summary>
        /// The Azure size check uses one threshold pair, whose unit is MB or percent according to
        /// the help text and the SizeEvaluationType select. The select and both numbers are tied to
        /// the SizeCheck.Enabled checkbox, and the numbers are bounded from 0 to int.MaxValue.
        /// </summary>
        private static List<ISchema> GetAzureSqlDatabaseSizeCheck()
        {
            return
            [
                new SchemaInputAttrMsgs("SizeCheck.Enabled", FieldType.checkbox, "Enable feature Monitoring for database Size Check", "Enabled when checked"),

                new SchemaSelectAttr("SizeCheck.SizeEvaluationType", "Size Evaluation Type", "The type of evaluation to use for the size check", "(key*1) as value for (key,value) in $AutoField.values.SizeEvaluationType", new AttributeShowOnCheckbox("SizeCheck.Enabled")),

                new SchemaInputAttrMsgs("SizeCheck.WarningSize", FieldType.number, "Warning Size", "The size (in MB or %) of the database to trigger a Warning alert",
                    new AttrShowRequiredMaxMinOnCheckbox("SizeCheck.Enabled", int.MaxValue, 0),
                    new MessageRequired { Required = "Warning Size" }
                ),

                new SchemaInputAttrMsgs("SizeCheck.ErrorSize", FieldType.number, "Error Size", "The size (in MB or %) of the database to trigger an Error alert",
                    new AttrShowRequiredMaxMinOnCheckbox("SizeCheck.Enabled", int.MaxValue, 0),
                    new MessageRequired { Required = "Error Size" }
                )
                ];
        }

        #endregion

        #region SQL Server (GENERAL)

        /// <summary>
        /// Extension that adds the General tab; the id is "tab" + propertyName + "General", for
        /// example "tabConnectionsGeneral".
        /// </summary>
        private static void AddSQLServerGeneralTab(this SchemaContainers tabs, string propertyName)
        {
            tabs.AddSchemaInContainer(
                $"tab{propertyName}General",
                "<span title=\"General settings\"><span><i class=\"far fa-fw fa-gear\"></i></span> General</span>",
                GetGeneralTab(propertyName));
        }

        /// <summary>
        /// The switch picks a sample connection string that only feeds the ConnectionString help
        /// text below. For "PostgreSqlDatabases" the Enabled help reads "When checked, Monitor the
        /// 'PostgreSQL' configuration, otherwise do not". Name and ConnectionString are required,
        /// and the connection string uses the password field type.
        /// </summary>
        private static List<ISchema> GetGeneralTab(string propertyName)
        {
            var defaultConnectionString = string.Empty;

            // The case labels match the DisplayName keys exactly, since a switch on a string
            // compares ordinally. An unmatched key leaves the sample empty, but the DisplayName
            // lookup below then throws.
            switch (propertyName)
            {
                case "PostgreSqlDatabases":

                    defaultConnectionString = "Username=TheUser;Password=ThePassword;Host=localhost;Port=5432;Database=TheDatabase;Pooling=True;Minimum Pool Size=0;";

                    break;

                case "Connections":

                    defaultConnectionString = "Data Source=localhost;Initial Catalog=MSDB;Trusted_Connection=True;Connection Timeout=10;Encrypt=true;TrustServerCertificate=true;";

                    break;

                case "AzureSqlDatabases":

                    defaultConnectionString = "Server=tcp:TheName.database.windows.net.se,1433;Initial Catalog=TheAzureSQLDB;Persist Security Info=False;User ID=TheUser;Password='ThePassword';MultipleActiveResultSets=False;Encrypt=True;TrustServerCertificate=False;Connection Timeout=15";

                    break;

                default:
                    break;
            }

            return
            [
                new SchemaInput("Enabled", FieldType.checkbox, "Enabled",
            "When checked, Monitor the '" + DisplayName[propertyName] + "' configuration, otherwise do not"),
                new SchemaInputAttrMsgs("Name", FieldType.text, "Configuration name",
                "Unique name for this connection (configuration)",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Configuration name is required" }),
                new SchemaInput("Description", FieldType.textarea, "Description",
                "Logical short description for this configuration"),
                new SchemaInputAttrMsgs("ConnectionString", FieldType.password, "Connection String",
                "The connection string in use for this configuration " + " (default is: '" + defaultConnectionString + "')",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Connection string is required" })
            ];
        }

        #endregion

        #region SQL Backups

        /// <summary>
        /// Backups tab: an enable checkbox, global warning and error time spans that are required
        /// only while Backup.Enabled is checked, a description, then the per-database repeat. The
        /// fields are added in the order they appear in the list.
        /// </summary>
        private static List<ISchema> GetBackup()
        {
            var schemaList = new List<ISchema>
            {
                new SchemaInput("Backup.Enabled", FieldType.checkbox, "Enable Monitoring of SQL Backups",
                    "When checked, Monitor for SQL Server backups is enabled, otherwise it is not")
            };

            schemaList.Add(
                new SchemaInputAttrMsgs(
                    "Backup.WarningTimeSpan",
                    FieldType.text,
                    "Warning Time Span",
                    "The longest allowed timespan for warning on last backup (Format days.hours:minutes:seconds e.g 7.12:30:59)",
                    new AttrShowRequiredOnCheckbox("Backup.Enabled"),
                    new MessageRequired { Required = "Warning Time Span" }
                )
            );

            schemaList.Add(
                new SchemaInputAttrMsgs(
                    "Backup.ErrorTimeSpan",
                    FieldType.text,
                    "Error Time Span",
                    "The longest allowed timespan for error on last backup (Format days.hours:minutes:seconds e.g 7.12:30:59)",
                    new AttrShowRequiredOnCheckbox("Backup.Enabled"),
                    new MessageRequired { Required = "Error Time Span" }
                )
            );

            schemaList.Add(
                new SchemaInput(
                    "Backup.Description",
                    FieldType.textarea,
                    "Description",
                    "User friendly description for resource"
                )
            );

            // A nested repeat keyed "Backup.SpecificBackups", relative to the connection item,
            // with SqlServerSpecificBackup.DefaultSettings().
            var specificBackupsRepeat = new SchemaRepeat("Backup.SpecificBackups", "Specific backup configurations",
                "List of databases with specific backup Monitoring configurations", RepeatSpecificBackupsSchema(),
                SqlServerSpecificBackup.DefaultSettings());

            schemaList.Add(specificBackupsRepeat);

            return schemaList;
        }

        /// <summary>
        /// Per-database backup override: DatabaseName and both time spans are always required,
        /// unlike the global pair, which depends on Backup.Enabled.
        /// </summary>
        private static List<ISchema> RepeatSpecificBackupsSchema()
        {
            var repeatSpecificBackupsList = new List<ISchema> {
             new SchemaInputAttrMsgs("DatabaseName", FieldType.text, "Database name", "The name of the specific database",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Database Name is required" }
                ),

              new SchemaInputAttrMsgs(
                "WarningTimeSpan",
                 FieldType.text,
                 "Warning Time Span",
                 "The longest allowed timespan before state 'Warning' is set for this specific database. (Format days.hours:minutes:seconds e.g 7.12:30:59)",
                 new AttributeRequired {Required = true},
                 new MessageRequired { Required = "Warning Time Span" }
                             ),

              new SchemaInputAttrMsgs(
                 "ErrorTimeSpan",
                 FieldType.text,
                 "Error Time Span",
                 "The longest allowed timespan before state 'error' is set for this specific database. (Format days.hours:minutes:seconds e.g 7.12:30:59)",
                 new AttributeRequired {Required = true},
                 new MessageRequired { Required = "Error Time Span" }
                             ),

             new SchemaInput("Description", FieldType.textarea, "Description", "User friendly description for specific SQL backup configuration")
            };

            var containersInRepeat = new SchemaContainers(ContainerType.accordion);

            // For the first override of the second connection, the header resolves to
            // Connections[1].Backup.SpecificBackups[0].DatabaseName.
            containersInRepeat.AddSchemaInContainer("accordionsSpecificBackups", "Backup: {{$AutoField.this.Connections[$parent.$index].Backup.SpecificBackups[$index].DatabaseName}}", repeatSpecificBackupsList);

            return [containersInRepeat];
        }

        #endregion

        #region SQL Execute Commands

        /// <summary>
        /// Two inputs, command type and command text, with the same option source and editor as the
        /// monitoring statement tab.
        /// </summary>
        private static List<ISchema> RepeatExecuteCommandsSchema()
        {
            var repeatExecuteSPCommandsList = new List<ISchema>
            {
                new SchemaSelect("CommandType", "Command Type", "The type of SQL command", "(key*1) as value for (key,value) in $AutoField.values.ExecuteCommands"),
                new SchemaCodemirror("ExecuteCommand", "Execute Command", "The SQL command to execute", "sql")
            };

            return repeatExecuteSPCommandsList;
        }

        #endregion

        #region Settings

        /// <summary>
        /// Root-level Settings tab: a required Environment name, the Debug checkbox that the
        /// Settings tab title watches, and a culture select. Its option expression is "(key) as
        /// value" without *1, so the selected culture stays a string key, unlike the numeric
        /// selects elsewhere.
        /// </summary>
        private static List<ISchema> GetSettings()
        {
            var schemaList = new List<ISchema>
            {
                new SchemaInputAttrMsgs("Environment", FieldType.text, "Environment", "The name for the type of environment (Test/Prod/QA)",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Environment is required" }
                ),

                 new SchemaCheckbox("Debug", "Debug", "When checked, the monitoring agent writes detailed debug information to the local log file. This option is disabled by default"),

                 new SchemaSelect("CultureInfo", "Culture Information", "Culture information defines the culturally appropriate format of displaying dates and times", "(key) as value for (key,value) in $AutoField.values.CultureInfoList")
            };

            return schemaList;
        } 
        #endregion
    }
}
