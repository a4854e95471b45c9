/*
 * Builds the JSON schema for the Boomi monitoring agent's configuration form and returns it as a
 * string. GetSchema, the only public method, fills a container with default static values and a
 * top-level tab set, then serializes it with Newtonsoft.Json. The first tab is a repeat of Boomi
 * entries, each shown as an accordion panel that wraps three tabs: connection, thresholds and
 * authentication. The thresholds tab nests a second repeat of per-process entries, also shown as
 * accordions. Every call builds new objects, so there is no shared state and no required call
 * order.
 */
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration;
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.DellBoomi.App.ApiControllers
{
    public static class RemoteConfigSchemaJsonHelper
    {
        public static string GetSchema()
        {
            // The select in GetSettings reads its options from $AutoField.values.CultureInfoList,
            // so that list has to come from the BoomiStaticValues placed in values here; the
            // schema list starts empty and is filled only by the AddSchema call below.
            var json = new AutoFieldsContainer() { values = new BoomiStaticValues(), schema = new List<ISchema>() };

            var schemaContainer = new SchemaContainers(ContainerType.Tabs);

            schemaContainer.AddSchemaInContainer("tabBoomies", "Boomies", GetBoomiesRepeat());
            // The tab label is raw HTML with an ng-show expression, so the bug icon appears only
            // while the top-level Debug checkbox defined in GetSettings is ticked.
            schemaContainer.AddSchemaInContainer("tabSettings", "<span ng-show=\"$AutoField.this.Debug\"><i class=\"far fa-fw fa-bug text-warning\" title=\"Debug enabled\"></i></span> Settings", GetSettings());

            json.AddSchema(schemaContainer);
            // Only here is the schema tree turned into text, so whatever the schema and value
            // objects expose to Newtonsoft.Json is what the form receives.
            return Newtonsoft.Json.JsonConvert.SerializeObject(json);
        }

        private static ISchema GetBoomiesRepeat()
        {
            var txtLabel = "Boomies";

            var repeatItems = RepeatBoomiResourceGroupsSchema(true);

            // This object is the default for each newly added Boomi entry: enabled, threshold
            // evaluation on, token authentication off, empty strings and zero TimeSpans (new
            // TimeSpan() is 00:00:00).
            var repeatModel = new BoomiMonitoring() { Enabled = true, Name = "", Username = "", PasswordToken = "", UseTokenAuthentication = false, AccountId = "", BoomiProcessSpecifics = new List<BoomiProcessSpecific>(), EnableThresholdEvaluation = true, WarningTimeSpan = new TimeSpan(), ErrorTimeSpan = new TimeSpan() };

            // The key "Boomies" is the array path that the accordion header template indexes as
            // $AutoField.this.Boomies[$index].
            var repeatSchema = new SchemaRepeat("Boomies", txtLabel, "", repeatItems, repeatModel);

            return repeatSchema;
        }

        private static List<ISchema> RepeatBoomiResourceGroupsSchema(bool cloudHubVersion)
        {
            var schemasAccordionEnv = new List<ISchema>();

            // The accordion is the outer wrapper for each repeated item, and the tab set built
            // next becomes its single child.
            var schemaAccordion = new SchemaContainers(ContainerType.Accordion);

            var schemaTabs = new SchemaContainers(ContainerType.Tabs);

            schemaTabs.AddSchemaInContainer("tabBoomiConnection", "<span><i class=\"far fa-fw fa-cog\" title=\"Basic settings\"></i></span> Basic", GetSBConnection());
            schemaTabs.AddSchemaInContainer("tabBoomiThresholds", "<span><i class=\"far fa-fw fa-sliders-h\" title=\"Boomi Thresholds\"></i></span> Boomi Thresholds", GetBoomiThresholdsTab());
            schemaTabs.AddSchemaInContainer("tabBoomiAuthentication", "<span><i class=\"far fa-fw fa-user-secret\" title=\"Authentication settings\"></i></span> Authentication", GetSBAuthenticationTab());

            schemasAccordionEnv.Add(schemaTabs);

            var txtHeader = "";

            // $index is the position of the current repeat item, so the third entry shows
            // Boomies[2].Name; the ban icon is shown only when that entry's Enabled is false.
            txtHeader = "<span ng-show=\"!$AutoField.this.Boomies[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Boomi: {{$AutoField.this.Boomies[$index].Name}}";

            schemaAccordion.AddSchemaInContainer("accordionServer", txtHeader, schemasAccordionEnv);

            var schemas = new List<ISchema>() {
                schemaAccordion
            };
            return schemas;
        }

        private static List<ISchema> GetSBConnection()
        {
            // Enabled passes null attributes and messages, so it has no validation, while Name and
            // AccountId are required and each has its own message.
            var schemas = new List<ISchema>() {
                new SchemaInputAttrMsgs("Enabled", FieldType.Checkbox, "Enabled", "Whether this configuration should be used", null, null),
                new SchemaInputAttrMsgs("Name", FieldType.Text, "Display name", "The user friendly name of this configuration", new AttributeRequired(){Required = true }, new MessageRequired(){ Required="Name is required" }),
                new SchemaInputAttrMsgs("AccountId", FieldType.Text, "Account Id", "The Account Id of the Boomi Platform", new AttributeRequired(){Required = true }, new MessageRequired(){ Required="Account Id is required" }), 
            };

            return schemas;
        }

        private static List<ISchema> GetBoomiThresholdsTab()
        {
            // The two TimeSpan fields use AttrShowRequiredOnCheckbox keyed to
            // "EnableThresholdEvaluation" instead of a plain required attribute, which links them
            // to that checkbox in the same list. In the help text, 7.12:30:59 reads as 7 days, 12
            // hours, 30 minutes and 59 seconds in TimeSpan's d.hh:mm:ss form. The nested repeat
            // uses a BoomiProcessSpecific with empty names, both checkboxes off and a default
            // DateTimeOffset as the template for each new process entry.
            var schemas = new List<ISchema>() {
                new SchemaInputAttrMsgs("EnableThresholdEvaluation", FieldType.Checkbox, "Enable Threshold Evaluation (Max Duration)", "Whether to use process threshold evalution", null, null),
                new SchemaInputAttrMsgs("WarningTimeSpan", FieldType.Text, "Warning TimeSpan", "The longest allowed timespan for a specific process to be In Process status before a warning arise. (days.hours: minutes: seconds e.g. 7.12: 30: 59)", new AttrShowRequiredOnCheckbox("EnableThresholdEvaluation"), new MessageRequired(){ Required="Warning TimeSpan is required" }), 
                new SchemaInputAttrMsgs("ErrorTimeSpan", FieldType.Text, "Error TimeSpan", "The longest allowed timespan for a specific process to be In Process status before an error arise. (days.hours: minutes: seconds e.g. 7.12: 30: 59)", new AttrShowRequiredOnCheckbox("EnableThresholdEvaluation"), new MessageRequired(){ Required="Error TimeSpan is required" }),
                new SchemaRepeat("ProcessSpecific", "Process Specific", "", RepeatBoomiProcessSpecific(), new BoomiProcessSpecific(){ Name = "", AtomName = "", ClearDateTime = new DateTimeOffset(), EnableThresholdEvaluation = false, EnableClearDateTime = false})
            };

            return schemas;
        }

        private static List<ISchema> GetSBAuthenticationTab()
        {
            // PasswordToken is one masked field that holds either a password or a token, depending
            // on UseTokenAuthentication; it carries a plain AttributeRequired, so it is required
            // in both cases.
            var schemas = new List<ISchema>() {

                new SchemaInputAttrMsgs("Username", FieldType.Text, "Username", "The username of the Boomi Platform", new AttributeRequired(){Required = true }, new MessageRequired(){ Required="Username is required" }),  
                new SchemaInputAttrMsgs("UseTokenAuthentication", FieldType.Checkbox, "Use Token Authentication", "Whether to use token authentication", null, null), 
                new SchemaInputAttrMsgs("PasswordToken", FieldType.Password, "Password / Token", "The password or token of the Boomi Platform account", new AttributeRequired(){ Required = true }, new MessageRequired(){ Required="Password/Token is required"}),
            };

            return schemas;
        }

        private static List<ISchema> RepeatBoomiProcessSpecific()
        {

            var schemaAccordionEnv = new SchemaContainers(ContainerType.Accordion);

            // $parent.$index selects the enclosing Boomi entry and $index the process inside it,
            // so the second process of the first Boomi shows Boomies[0].ProcessSpecific[1].Name @
            // Boomies[0].ProcessSpecific[1].AtomName.
            var txtHeader = "{{$AutoField.this.Boomies[$parent.$index].ProcessSpecific[$index].Name}} @ {{$AutoField.this.Boomies[$parent.$index].ProcessSpecific[$index].AtomName}}";

            schemaAccordionEnv.AddSchemaInContainer("accordionEnv", txtHeader, ProcessSpecificSchema());

            var schemas = new List<ISchema>() {
                schemaAccordionEnv
            };
            return schemas;
        }

        private static List<ISchema> ProcessSpecificSchema()
        {
            // The two checkboxes come first and use SchemaInput without attributes. ClearDateTime
            // is tied to EnableClearDateTime, and both TimeSpans are tied to
            // EnableThresholdEvaluation. The ClearDateTime hint asks for an ISO 8601 UTC stamp
            // such as 2000-01-31T08:00:00Z.
            var schemas = new List<ISchema>() {
                new SchemaInput("EnableClearDateTime", FieldType.Checkbox, "Clear Date Time Enabled", "Checked if disregarding process errors before certain time is required"),
                new SchemaInput("EnableThresholdEvaluation", FieldType.Checkbox, "Enable Threshold Evaluation (Max Duration)", "Checked if process excution time evalutaion is required"),
                new SchemaInputAttrMsgs("Name", FieldType.Text, "Name", "The Name of Process Specific", new AttributeRequired(){Required = true }, new MessageRequired(){ Required="Name is required" }),
                new SchemaInputAttrMsgs("AtomName", FieldType.Text, "Atom Name", "The Atom name in which the process resides", new AttributeRequired(){ Required = true }, new MessageRequired(){ Required="Atom Name is required"}),         
                new SchemaInputAttrMsgs("ClearDateTime", FieldType.Text, "Clear Date Time", "Disregard process errors before the specified Clear Date Time (yyyy-MM-ddTHH:mm:ssZ)", new AttrShowRequiredOnCheckbox("EnableClearDateTime"), new MessageRequired(){ Required="ClearDateTime is required"}),
                new SchemaInputAttrMsgs("WarningTimeSpan", FieldType.Text, "Warning TimeSpan", "The longest allowed timespan for a specific process to be In Process status before a warning arise. (days.hours: minutes: seconds e.g. 7.12: 30: 59)", new AttrShowRequiredOnCheckbox("EnableThresholdEvaluation"), new MessageRequired(){ Required="Warning TimeSpan is required" }), 
                new SchemaInputAttrMsgs("ErrorTimeSpan", FieldType.Text, "Error TimeSpan", "The longest allowed timespan for a specific process to be In Process status before an error arise. (days.hours: minutes: seconds e.g. 7.12: 30: 59)", new AttrShowRequiredOnCheckbox("EnableThresholdEvaluation"), new MessageRequired(){ Required="Error TimeSpan is required" })
            };
            return schemas;
        }

        private static List<ISchema> GetSettings()
        {
            // The CultureInfo option string uses AngularJS ng-options syntax, "(key) as value for
            // (key,value) in ...". Each entry's value is shown as the label, and its key is what
            // gets stored in the field.
            var schemas = new List<ISchema>() {
                new SchemaInputAttrMsgs("Environment", FieldType.Text, "Environment", "The Environment (Test/Prod/QA)", new AttributeRequired(){ Required = true }, new MessageRequired(){ Required="Environment is required"}),
                
                new SchemaCheckbox("Debug", "Debug", "When enabled, the agent will write detailed debug information to the local log file. This option is disabled by default"),
                new SchemaSelect("CultureInfo", "Culture Information", "Gets or sets the culture information that defines the culturally appropriate format of displaying dates and times", "(key) as value for (key,value) in $AutoField.values.CultureInfoList")
            };

            return schemas;
        }
    }
}
