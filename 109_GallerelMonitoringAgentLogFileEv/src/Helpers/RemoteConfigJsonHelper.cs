/*
 * Builds the JSON description of the configuration form for log-file monitoring. GetSchema fills
 * an AutoFieldsContainer with the dropdown values from LogFileEventsStaticValues and one tab
 * container holding three tabs: log file events, applications and settings. It then serializes the
 * whole graph with Json.NET. The log-file tab repeats one item layout from RepeatPathsSchema: an
 * accordion of sub-tabs for general, files, start match, end match and timed match, plus a default
 * LogFileEvent. Dotted field names such as "StartMatch.LineContains" and expression strings like
 * "!$data.EndMatch.IsDisabled" bind inputs to nested properties of the configured object. Every
 * helper is static and keeps no state, so each call builds a fresh object graph.
 */
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.Libraries.Contracts.DataContracts;
using Newtonsoft.Json;
using Gallerel.MonitoringAgent.LogFileEvents.Models.Settings;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.LogFileEvents.Helpers
{
    /// <summary>
    /// Class that contains methods for getting RemoteConfigDefinition
    /// </summary>
    public static class RemoteConfigJsonHelper
    {
        /// <summary>
        /// Gets the schema.
        /// </summary>
        /// <returns></returns>
        public static string GetSchema()
        {
            // The values object is what the select expressions read as
            // $AutoField.values.IncludeFileByTime and $AutoField.values.CultureInfoList. The
            // schema list must exist before AddSchema runs, because that extension adds to it
            // without checking.
            AutoFieldsContainer container = new AutoFieldsContainer() { values = new LogFileEventsStaticValues(), schema = new List<ISchema>() };

            // A single tab container is the only top-level schema; every tab below is added into
            // it.
            var containerTabs = new SchemaContainers(ContainerType.tab);

            // Besides the field layout, SchemaRepeat gets a LogFileEvent filled with starting
            // values. The time spans follow the days.hours:minutes:seconds pattern, so the
            // defaults are 10 minutes to warn, 20 minutes to error and one day back for file
            // selection. The date regex captures a "yyyy-MM-dd HH:mm:ss.fff" timestamp in group 1.
            // The value regex captures the digits after '#', so "#42" yields "42" as group 1.
            var logFileEventsSchema = new SchemaRepeat(
                "LogFileEvents",
                "Configurations",
                "Monitoring options for Log Files",
                RepeatPathsSchema(),
                new LogFileEvent
                {
                    ApplicationId = 0,
                    Name = string.Empty,
                    Description = string.Empty,
                    WarningTimeSpan = "0.00:10:00",
                    ErrorTimeSpan = "0.00:20:00",
                    Folder = "C:\\temp",
                    Filter = string.Empty,
                    IncludeFileByTime = Models.Settings.IncludeFileByTime.Modified,
                    IncludeFileTimeSpan = "1.00:00:00",
                    ShowLinesInAction = false,
                    StartMatch = new RegexMatch()
                    {
                        LineContains = "Start to",
                        MatchDate = @"([0-9]{4}-[0-9]{2}-[0-9]{2} [0-9]{2}:[0-9]{2}:[0-9]{2}\.[0-9]{3})",
                        MatchDateGroups = "1",
                        MatchValue = @"#([0-9]{1,})",
                        MatchValueGroups = "1",
                        ErrorIfOnLine = ""
                    },
                    EndMatch = new RegexMatch()
                    {
                        LineContains = "End of",
                        MatchDate = @"([0-9]{4}-[0-9]{2}-[0-9]{2} [0-9]{2}:[0-9]{2}:[0-9]{2}\.[0-9]{3})",
                        MatchDateGroups = "1",
                        MatchValue = @"#([0-9]{1,})",
                        MatchValueGroups = "1",
                        ErrorIfOnLine = ""
                    }
                });

            // The {{...}} part is interpolated in the page, so the tab title shows the current
            // count of configured log file events.
            containerTabs.AddSchemaInContainer("tabLogFileEvents", "Log Files ({{$AutoField.this.LogFileEvents.length}})", logFileEventsSchema);
            containerTabs.AddSchemaInContainer("tabApplication", "Applications ({{$AutoField.this.Applications.length}})", RepeatApplications());
            // The span with the bug icon shows only while the Debug checkbox from GetSettings is
            // checked, so the tab flags debug mode.
            containerTabs.AddSchemaInContainer("tabSettings", "<span ng-show=\"$AutoField.this.Debug\"><i class=\"far fa-fw fa-bug text-warning\" title=\"Disabled\"></i></span> Settings", GetSettings());

            container.AddSchema(containerTabs);

            // Json.NET writes the Dictionary<int,string> of IncludeFileByTime with its integer
            // keys as JSON object property names, which are strings.
            return JsonConvert.SerializeObject(container);
        }

        private static SchemaRepeat RepeatApplications()
        {
            // Default new Application entries start with ApplicationId 1 and empty name and
            // description.
            return new SchemaRepeat(
                "Applications",
                "Applications",
                "",
                RepeatApplicationsSchema(),
                new Application
                {
                    ApplicationId = 1,
                    Name = string.Empty,
                    Description = string.Empty
                });
        }

        private static List<ISchema> RepeatApplicationsSchema()
        {
            var list = new List<ISchema>();
            // Each application entry is wrapped in an accordion panel; the returned list holds
            // only that panel, not the fields themselves.
            var inputGroup = new SchemaContainers(ContainerType.accordion);

            // The field is marked required, and the message pairs with that requirement.
            list.Add(new SchemaInputAttrMsgs("ApplicationId", FieldType.number, "ApplicationId", "A unique Id, this number must be greater than 0 (zero)", new AttributeRequired() { Required = true }, new MessageRequired() { Required = "Unique positive id (integer) for the Application" }));
            list.Add(new SchemaInputAttrMsgs("Name", FieldType.text, "Name", "Name of the Application", new AttributeRequired() { Required = true }, new MessageRequired() { Required = "Enter a unique name for the Application" }));
            list.Add(new SchemaInput("Description", FieldType.textarea, "Description", "A short user friendly description about the Application"));

            // $index is the position within the repeated Applications array, so each panel header
            // reads as "Id: Name" for its own entry, for example "1: Billing".
            inputGroup.AddSchemaInContainer("accordionServer", "{{$AutoField.this.Applications[$index].ApplicationId}}: {{$AutoField.this.Applications[$index].Name}}", list);

            var repeatServices = new List<ISchema>();
            repeatServices.Add(inputGroup);

            return repeatServices;
        }

        /// <summary>
        /// These three fields sit directly on the configured root object, not inside a repeated
        /// item.
        /// </summary>
        private static List<ISchema> GetSettings()
        {
            // The option expression stores the culture name as the value and shows the dictionary
            // text. For example, key "en-US" is displayed as "English (United States) (en-US)",
            // using the native name built in LogFileEventsStaticValues.
            var scheme = new List<ISchema>()
            {
                new SchemaInputAttrMsgs("Environment", FieldType.text, "Environment", "The name for the type of Environment (e.g Test/Prod/QA)", new AttributeRequired() { Required = true }, new MessageRequired() { Required = "Environment name is required" }),
                new SchemaCheckbox("Debug", "Debug", "When checked, the monitor agent writes detailed debug information to the local log file. This option is disabled by default"),
                new SchemaSelect("CultureInfo", "Culture Information", "Culture information defines the date and time format used when displaying date and time", "(key) as value for (key,value) in $AutoField.values.CultureInfoList")
            };

            return scheme;
        }

        private static List<ISchema> RepeatPathsSchema()
        {
            // The accordion wraps a tab container, so each log file event opens into its own set
            // of sub-tabs.
            var inputGroup = new SchemaContainers(ContainerType.accordion);
            var containerTab = new SchemaContainers(ContainerType.tab);

            /* General */
            var generalSchema = new List<ISchema>()
            {
                new SchemaInputAttrMsgs("Name", FieldType.text, "Display name", "A user friendly name.", new AttributeRequired() { Required = true }, new MessageRequired() { Required = "Display name is required" }),
                new SchemaInput("Description", FieldType.textarea, "Description for the monitored log files", ""),
            };
            // Called without a parent name, so the field binds to the item's own ApplicationId.
            // This is the same property name that the Applications entries use.
            generalSchema.AddApplicationIdSchema();
            generalSchema.Add(new SchemaCheckbox("ShowLinesInAction", "Show lines in action", "If the logged line of text should be shown in the result"));
            // ClearDateTime is a free-text input and not a date picker; the IncludeFileByTime
            // options 0, 1 and 4 refer to it.
            generalSchema.Add(new SchemaInput("ClearDateTime", FieldType.text, "Clear Date Time", "Clear/Ignore all warning(s) and errors(s) that occurred before this time, log files with an older modified/write time will not be opened and evaluated."));

            containerTab.AddSchemaInContainer("tabGeneral", "<span><i class=\"far fa-fw fa-cog \" title=\"General settings\"></i></span> General", generalSchema);

            /* Files */ 
            var pathsSchema = new List<ISchema>()
            {   
                new SchemaInputAttrMsgs("Folder", FieldType.text, "Folder", "The folder to look for log files monitor. Provide a valid path reachable for the agent.", new AttributeRequired() { Required = true }, new MessageRequired() { Required = "Folder is required" }),
                new SchemaInput("Filter", FieldType.text, "Filter", "RegEx format to only get a specific type of files"),
                new SchemaSelect("IncludeFileByTime", "Include files time option", "Which files should be included in the evaluation, using time from the file system", "(key*1) as value for (key,value) in $AutoField.values.IncludeFileByTime"),
                new SchemaInputAttrMsgs("IncludeFileTimeSpan", FieldType.text, "File time span", "Time span used to go back in time to evaluate files", new AttributeIfOnSelect("IncludeFileByTime", 4.ToString(), 3.ToString(), 2.ToString()), new MessageRequired() { Required = "File time span is required" }),
            };

            // Folder and IncludeFileByTime feed the file selection. Filter is optional and
            // IncludeFileTimeSpan is conditional.
            containerTab.AddSchemaInContainer("tabFiles", "<span><i class=\"far fa-fw fa-folder-open \" title=\"Folder and file settings\"></i></span> Files", pathsSchema);

            /* Match */
            var startSchemaMatch = GetStartSchemaMatch("StartMatch");
            // Every start-match field except ErrorIfOnLine is always required, because the start
            // match has no disable switch.
            containerTab.AddSchemaInContainer("tabStartMatch", "<span><i class=\"far fa-fw fa-arrow-from-left \" title=\"Start match options\"></i></span> Start Match", startSchemaMatch);

            /* Match */
            var endSchemaMatch = GetEndSchemaMatch("EndMatch");
            // End-match fields carry conditions tied to the End Match disable checkbox built in
            // GetEndSchemaMatch.
            containerTab.AddSchemaInContainer("tabEndMatch", "<span><i class=\"far fa-fw fa-arrow-to-right \" title=\"End match options\"></i></span> End Match", endSchemaMatch);

            /* Thresholds */
            var thresholdSchema = new List<ISchema>()
            {
                new SchemaInputAttrMsgs("WarningTimeSpan", FieldType.text, "Warning Time Span", "Warn if matching event (Match End) did not happen within this threshold", new AttrShowRequiredOnCheckbox("EndMatch.IsDisabled==false"), new MessageRequired() { Required = "" }),
                new SchemaInputAttrMsgs("ErrorTimeSpan", FieldType.text, "Error Time Span", "Error alert if matching event (Match End) did not happen within this threshold", new AttrShowRequiredOnCheckbox("EndMatch.IsDisabled==false"), new MessageRequired() { Required = "" }),
            };

            // The ban icon appears in the tab title only when the current item's
            // EndMatch.IsDisabled is true. The thresholds above are bound to the same flag through
            // "EndMatch.IsDisabled==false".
            containerTab.AddSchemaInContainer("tabThresholds", "<span ng-show=\"$AutoField.this.LogFileEvents[$index].EndMatch.IsDisabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span><span><i class=\"far fa-fw fa-chess-clock-alt \" title=\"If you are using Match End, you can also get alerts if events does not happen within user defined thresholds\"></i></span> Timed Match", thresholdSchema);

            // The accordion header shows the name of the log file event at the current repeat
            // index.
            inputGroup.AddSchemaInContainer("accordionPath", "Log File Event: {{$AutoField.this.LogFileEvents[$index].Name}}", containerTab);

            List<ISchema> repeatPathsSchema = new List<ISchema>();

            // SchemaRepeat takes a list of schemas, so the single accordion is wrapped in a
            // one-element list.
            repeatPathsSchema.Add(inputGroup);

            return repeatPathsSchema;
        }

        private static List<ISchema> GetStartSchemaMatch(string propertyName)
        {
            // propertyName prefixes every field path; with "StartMatch" the inputs bind to
            // properties of the nested RegexMatch, such as StartMatch.MatchDate.
            var scheme = new List<ISchema>()
            {
                new SchemaInputAttrMsgs(string.Format("{0}.LineContains", propertyName), FieldType.text, "Line contains", "RegEx to check if the line contains, 'X' start to check for date, value and error(s)", new AttributeRequired() { Required = true }, new MessageRequired() { Required = "Line Contains is required" }),
                new SchemaInputAttrMsgs(string.Format("{0}.MatchDate", propertyName), FieldType.text, "Match date", "RegEx to extract date and time", new AttributeRequired() { Required = true }, new MessageRequired() { Required = "Match Date is required" }),
                new SchemaInputAttrMsgs(string.Format("{0}.MatchDateGroups", propertyName), FieldType.text, "Matched date groups", "The RegEx match group numbers or named groups as a comma separated list for RegEx. E.g. '^([0-9]{4}-[0-9]{2}-[0-9]{2} [0-9]{2}:[0-9]{2}:[0-9]{2}\\.[0-9]{3})', use number 1", new AttributeRequired() { Required = true }, new MessageRequired() { Required = "Matched group is required" }),
                new SchemaInputAttrMsgs(string.Format("{0}.MatchValue", propertyName), FieldType.text, "Match value", "RegEx to extract value used to compare with end match", new AttributeRequired() { Required = true }, new MessageRequired() { Required = "Match Value is required" }),
                new SchemaInputAttrMsgs(string.Format("{0}.MatchValueGroups", propertyName), FieldType.text, "Matched value groups", "The RegEx match group numbers or named groups as a comma separated list for RegEx. E.g. 'Loading value '([0-9A-Z]{1,})', use number 1", new AttributeRequired() { Required = true }, new MessageRequired() { Required = "Matched group is required" }),
                new SchemaInput(string.Format("{0}.ErrorIfOnLine", propertyName), FieldType.text, "Error if found on line", "If the line contains RegEx match 'X' an error will be raised"),
            };

            return scheme;
        }

        private static List<ISchema> GetEndSchemaMatch(string propertyName)
        {
            // The IsDisabled checkbox comes first because every other field here depends on it.
            var scheme = new List<ISchema>()
            {
                new SchemaCheckbox(string.Format("{0}.IsDisabled", propertyName), "Is Disabled", "Whether End Match should be validated. This enables to evaluate single rows using RegEx."),
                new SchemaInputAttrMsgs(string.Format("{0}.LineContains", propertyName), FieldType.text, "Line contains", "RegEx to check if the line contains, 'X' start to check for date, value and error(s)", new AttrHideRequiredOnCheckbox(string.Format("{0}.IsDisabled", propertyName)), new MessageRequired() { Required = "Line Contains is required" }),
                new SchemaInputAttrMsgs(string.Format("{0}.MatchDate", propertyName), FieldType.text, "Match date", "RegEx to extract date and time", new AttrHideRequiredOnCheckbox(string.Format("{0}.IsDisabled", propertyName)), new MessageRequired() { Required = "Match Date is required" }),
                new SchemaInputAttrMsgs(string.Format("{0}.MatchDateGroups", propertyName), FieldType.text, "Matched date groups", "The RegEx match group numbers or named groups as a comma separated list for RegEx. E.g. '^([0-9]{4}-[0-9]{2}-[0-9]{2} [0-9]{2}:[0-9]{2}:[0-9]{2}\\.[0-9]{3})', use number 1", new AttrHideRequiredOnCheckbox(string.Format("{0}.IsDisabled", propertyName)), new MessageRequired() { Required = "Matched group is required" }),
                new SchemaInputAttrMsgs(string.Format("{0}.MatchValue", propertyName), FieldType.text, "Match value", "RegEx to extract value used to compare with end match", new AttrHideRequiredOnCheckbox(string.Format("{0}.IsDisabled", propertyName)), new MessageRequired() { Required = "Match Value is required" }),
                new SchemaInputAttrMsgs(string.Format("{0}.MatchValueGroups", propertyName), FieldType.text, "Matched value groups", "The RegEx match group numbers or named groups as a comma separated list for RegEx. E.g. 'Loading value '([0-9A-Z]{1,})', use number 1", new AttrHideRequiredOnCheckbox(string.Format("{0}.IsDisabled", propertyName)), new MessageRequired() { Required = "Matched group is required" }),
                new SchemaInputAttrMsgs(string.Format("{0}.ErrorIfOnLine", propertyName), FieldType.text, "Error if found on line", "If the line contains RegEx match 'X' an error will be raised", new AttrHideOnCheckbox(string.Format("{0}.IsDisabled", propertyName)), new MessageRequired() { }),
            };

            return scheme;
        }

        /// <summary>
        /// This is an extension method, so GetSchema can call container.AddSchema; it only appends
        /// to the list created in GetSchema.
        /// </summary>
        private static void AddSchema(this AutoFieldsContainer container, ISchema schema)
        {
            container.schema.Add(schema);
        }

        /// <summary>
        /// The optional parent name lets the ApplicationId field bind inside a nested object.
        /// </summary>
        private static void AddApplicationIdSchema(this List<ISchema> schema, string parrentObjectName = null)
        {
            var applicationIdName = string.Empty;

            // Null, empty and whitespace names all leave the path unprefixed.
            if (!string.IsNullOrWhiteSpace(parrentObjectName))
            {
                // For example, "Source" gives "Source.ApplicationId", while no argument gives
                // plain "ApplicationId".
                applicationIdName = $"{parrentObjectName}.";
            }

            schema.Add(new SchemaInputAttrMsgs(applicationIdName + "ApplicationId", FieldType.number, "Application Id", "", new AttributeRequired() { Required = true }, new MessageRequired() { Required = "Application Id is required" }));
        }
    }

    /// <summary>
    /// Class that generate hide field attribute
    /// </summary>
    public class AttrHideRequiredOnCheckbox : IAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AttrHideRequiredOnCheckbox"/> class.
        /// </summary>
        /// <param name="checkbox"></param>
        public AttrHideRequiredOnCheckbox(string checkbox)
        {
            // For checkbox "EndMatch.IsDisabled" this yields "!$data.EndMatch.IsDisabled".
            this.ngShow = string.Format("!$data.{0}", checkbox);
            // Using the same expression for ngRequired means the field is required exactly while
            // it is visible. Checking the disable box therefore hides the field and also drops the
            // requirement.
            this.ngRequired = this.ngShow;
        }

        /// <summary>
        /// Gets or sets the ng show.
        /// </summary>
        /// <value>
        /// The ng show.
        /// </value>
        public string ngShow
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ng required.
        /// </summary>
        /// <value>
        /// The ng required.
        /// </value>
        public string ngRequired
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Class that generate hide field attribute
    /// </summary>
    public class AttrHideOnCheckbox : IAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AttrHideOnCheckbox"/> class.
        /// </summary>
        /// <param name="checkbox"></param>
        public AttrHideOnCheckbox(string checkbox)
        {
            // Only ngShow is set, so the field hides with the checkbox but gets no required
            // condition from this attribute. This fits the optional ErrorIfOnLine field it is used
            // for.
            this.ngShow = string.Format("!$data.{0}", checkbox);
        }

        /// <summary>
        /// Gets or sets the ng show.
        /// </summary>
        /// <value>
        /// The ng show.
        /// </value>
        public string ngShow
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ng required.
        /// </summary>
        /// <value>
        /// The ng required.
        /// </value>
        public string ngRequired
        {
            // No constructor in this class assigns ngRequired, so it stays null unless a caller
            // sets it.
            get;
            set;
        }
    }
}
