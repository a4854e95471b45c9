/*
 * Builds the JSON description of the Dynamics CRM monitor agent's remote configuration form, which
 * a client renders using AngularJS-style expressions against a $AutoField object. GetSchema is the
 * only public entry point. It creates a tab container with a general tab and a settings tab: the
 * general tab holds a repeat of Dynamics CRM entries, and the whole AutoFieldsContainer is then
 * serialized with Json.NET. Each private builder returns a new List<ISchema> of fields or
 * containers. The repeat builders nest further repeats, so property paths in inner fields are
 * relative to the current repeated item. Model template methods supply the object a newly added
 * repeated entry starts from, and every call rebuilds everything from scratch.
 */
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Newtonsoft.Json;
using Gallerel.MonitoringAgent.DynamicsCRM.Models;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Settings;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Helpers
{
    /// <summary>
    /// Stateless helper: the class has no fields, and every method creates new schema objects on
    /// each call.
    /// </summary>
    public static class RemoteConfigJsonHelper
    {
        /// <summary>
        /// Assembles the top-level tab container and returns it as a JSON string; the container's
        /// schema list starts empty and receives one entry, the main container, before
        /// serialization.
        /// </summary>
        public static string GetSchema()
        {
            // The select fields further down read CultureInfoList and LicenseEvaluationType from
            // $AutoField.values, so those lists are looked up in what this values object
            // serializes to.
            var autoFieldsContainer = new AutoFieldsContainer
            {
                values = new LogFileEventsStaticValues(),
                schema = []
            };

            // The top level uses tabs. The repeated property name DynamicCRMOnlines is also the
            // root of every index expression used in nested captions, such as
            // $AutoField.this.DynamicCRMOnlines[$index], so renaming it means changing those
            // strings too.
            var mainContainer = new SchemaContainers(
                Gallerel.Libraries.Models.Generic.AutoFields.Types.ContainerType.tab);

            // Dynamics CRM

            var repeatsDynamicsCRM =
                new SchemaRepeat(
                    property: "DynamicCRMOnlines",
                    label: "Dynamics CRMs",
                    description: "Dynamics CRMs are the sites the Microsoft Dynamics CRM the Monitor Agent is monitoring",
                    schema: RepeatDynamicsCRMsSchema(),
                    modelTemplate: DynamicsCRMModel());

            // The repeat is the single schema of the general tab: RepeatDynamicsCRMsSchema
            // supplies its per-item fields and DynamicsCRMModel the object a newly added entry
            // starts with.
            mainContainer.AddSchemaInContainer(
                containerId: "tabGeneral",
                containerName: "Dynamics CRM",
                repeatsDynamicsCRM);

            // Settings
            mainContainer.AddSchemaInContainer(
                containerId: "tabSettings",
                containerName: "<span ng-show=\"$AutoField.this.Debug\"><i class=\"far fa-fw fa-bug text-warning\" title=\"Disabled\"></i></span> Settings",
                GetSettings());

            // The settings tab caption embeds an ng-show span that shows a bug icon while the root
            // Debug checkbox is checked. Its fields bind to the root configuration object rather
            // than to a repeated CRM entry.
            autoFieldsContainer.AddSchema(mainContainer);

            // Json.NET runs with default settings, so member names such as values and schema are
            // emitted as declared, and TimeSpan values inside the templates become strings like
            // 08:00:00.
            return JsonConvert.SerializeObject(autoFieldsContainer);
        }

        /// <summary>
        /// Fields of the agent-wide settings tab. Environment and MonitorAgentConnectionString
        /// carry both a required attribute and a required message, while Debug and CultureInfo
        /// carry neither. The CultureInfo select uses an ng-options style comprehension that stores
        /// each key of $AutoField.values.CultureInfoList as it is, without the numeric conversion
        /// the license select applies.
        /// </summary>
        private static List<ISchema> GetSettings()

        {
            // List order is the order in which the fields are handed to the settings container;
            // the @ prefix on the connection string description only changes how the literal
            // treats backslashes.
            var addSchema = new List<ISchema>
            {
                new SchemaInputAttrMsgs(
                    property: "Environment",
                    fieldType: FieldType.text,
                    label: "Environment",
                    description: "The name for the type of environment (Test/Prod/QA)",
                    attr: new AttributeRequired { Required = true },
                    msgs: new MessageRequired { Required = "Environment is Required" }),
                new SchemaCheckbox(
                    property: "Debug",
                    label: "Debug",
                    description: "When checked, the agent will write detailed debug information to the local log file. This option is disabled by default"),
                new SchemaSelect(
                    property: "CultureInfo",
                    label: "Culture Information",
                    description: "Culture information defines the culturally appropriate format of displaying dates and times",
                    list: "(key) as value for (key,value) in $AutoField.values.CultureInfoList"),
                new SchemaInputAttrMsgs(
                    property: "MonitorAgentConnectionString",
                    fieldType: FieldType.text,
                    label: "Monitor Agent Database Connection String",
                    description: @"Connection String to the database where the Monitor Agent can store information (example 'Server=localhost;Database=IM_MonitorAgent_DynamicsCRM;Integrated Security=SSPI;Connection Timeout=60')",
                    attr: new AttributeRequired { Required = true },
                    msgs: new MessageRequired { Required = "Connection String is required" })
            };

            return addSchema;
        }

        /// <summary>
        /// Template for a new DynamicsCRMObject added through the repeat. Name and OrganizationUri
        /// hold placeholder text matching the Uri field's description, and the credentials start
        /// empty. The three option groups come from their GetDefaults methods, and the three
        /// specifics collections start empty so each nested repeat begins with no entries.
        /// </summary>
        private static DynamicsCRMObject DynamicsCRMModel()
        {
            return new DynamicsCRMObject
            {
                Name = "Name",
                OrganizationUri = "https://[YOURNAME].api.crm4.dynamics.com",
                Username = "",
                Password = "",
                LicenseUsage = LicenseUsage.GetDefaults(),
                WorkflowOptions = Models.Settings.WorkflowOptions.GetDefaults(),
                InactiveUserOptions = Models.Settings.InactiveUserOptions.GetDefaults(),
                InactiveUserSpecifics = [],
                WorkflowSpecifics = [],
                ProcessingStepSpecifics = []
            };
        }

        /// <summary>
        /// Per-item schema for each CRM entry: an accordion panel wrapping a tab container with
        /// four tabs, added in the order Workflows, User, License, Connection. Field properties
        /// inside are relative to the current DynamicsCRMObject, for example
        /// InactiveUserOptions.Enabled rather than a path from the root.
        /// </summary>
        private static List<ISchema> RepeatDynamicsCRMsSchema()
        {
            // An accordion wraps the tabs, so each CRM entry gets one panel and its four tabs live
            // inside it.
            var panelContainer = new SchemaContainers(
                Gallerel.Libraries.Models.Generic.AutoFields.Types.ContainerType.accordion);

            var tabContainer = new SchemaContainers(
                Gallerel.Libraries.Models.Generic.AutoFields.Types.ContainerType.tab);

            // Workflow/Processing steps
            tabContainer.AddSchemaInContainer(
                containerId: "tabWorkflows",
                containerName: "Workflows/Processing steps",
                WorkflowSettings());

            // The ! in the ng-show makes the ban icon appear in the User tab caption only while
            // the current entry's InactiveUserOptions.Enabled is false; $index here is the index
            // in the CRM repeat.
            tabContainer.AddSchemaInContainer(
                containerId: "tabUser",
                containerName: "<span ng-show=\"!$AutoField.this.DynamicCRMOnlines[$index].InactiveUserOptions.Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> User",
                InactiveUsersSettings());

            // License
            tabContainer.AddSchemaInContainer(
                containerId: "tabLicese",
                containerName: "License",
                LicenseSettings());

            // Connection
            tabContainer.AddSchemaInContainer(
                containerId: "tabConnection",
                containerName: "Connection",
                ConnectionSettings());

            // AddSchemaInContainer takes a list, so the tab container is wrapped as the panel's
            // single child.
            var schemaList = new List<ISchema>
            {
                tabContainer
            };

            // The {{...}} caption is evaluated on the client for each repeated item; for example,
            // an entry named Sales at index 0 would read Dynamics CRM: Sales.
            panelContainer.AddSchemaInContainer(
                containerId: "accordionCRM",
                containerName: "Dynamics CRM: {{$AutoField.this.DynamicCRMOnlines[$index].Name}}",
                schemaList);

            // The repeat's item schema is a one-element list holding the accordion.
            var addSchema = new List<ISchema>
            {
                panelContainer
            };
            return addSchema;
        }

        /// <summary>
        /// Fields of the User tab. The three time span inputs are tied to the
        /// InactiveUserOptions.Enabled checkbox through AttributeShowOnCheckbox rather than marked
        /// with AttributeRequired. The list ends with a nested repeat of specific users.
        /// </summary>
        private static List<ISchema> InactiveUsersSettings()
        {
            var addSchema = new List<ISchema>
            {
                new SchemaCheckbox(
                    property: "InactiveUserOptions.Enabled",
                    label: "Enable monitoring of inactive users",
                    description: "When checked (enabled), the agent will monitor user logins in Dynamics CRM. This option is enabled by default"),

                new SchemaInputAttrMsgs(
                    property: "InactiveUserOptions.WarningTimeSpan",
                    fieldType: FieldType.text,
                    label: $"Warning Time Span",
                    description: "The longest allowed time span before Warning alert (days.hours:minutes:seconds e.g 7.12:30:59)",

                    attr:
                        new AttributeShowOnCheckbox(checkbox: "InactiveUserOptions.Enabled"),

                    msgs: new MessageRequired { Required = "Warning Time Span is required" }),

                new SchemaInputAttrMsgs(
                    property: "InactiveUserOptions.ErrorTimeSpan",
                    fieldType:FieldType.text,
                    label: $"Error Time Span",
                    description: "The longest allowed time span before Error alert (days.hours:minutes:seconds e.g 7.12:30:59)",

                    attr:
                        new AttributeShowOnCheckbox(checkbox: "InactiveUserOptions.Enabled"),

                    msgs: new MessageRequired { Required = "Warning Time Span is required" }),

                new SchemaInputAttrMsgs(
                    property: "InactiveUserOptions.HistoryTimeSpan",
                    fieldType:FieldType.text,
                    label: $"History Time Span",
                    description: "The longest back in time to save user operations audit history, the last record for each user will still be saved (days.hours:minutes:seconds e.g 7.12:30:59). This setting will have impact on the size for saved data.",


                    attr:
                        new AttributeShowOnCheckbox(checkbox: "InactiveUserOptions.Enabled"),

                    msgs: new MessageRequired { Required = "History Time Span is required" })
            };

            // Nested repeat of users inside the current CRM entry; its item schema and template
            // come from RepeatInactiveUserSpecificsSchema and InactiveUserSpecificModel.
            var repeatsWorkflows =
                new SchemaRepeat(
                    property: "InactiveUserSpecifics",
                    label: "Specific users",
                    description: "",
                    schema: RepeatInactiveUserSpecificsSchema(),
                    modelTemplate: InactiveUserSpecificModel());
            // Appended last, after the three inline user fields.
            addSchema.Add(repeatsWorkflows);

            return addSchema;
        }

        /// <summary>
        /// Template for a new specific user. Evaluate starts false, so a newly added user shows the
        /// empty-square icon in its accordion caption until it is checked.
        /// </summary>
        private static SpecificUser InactiveUserSpecificModel()
        {
            return new SpecificUser
            {
                Username = "username@domain.onmicrosoft.com",
                Evaluate = false
            };
        }

        /// <summary>
        /// Item schema for a specific user: an accordion panel whose caption switches between two
        /// icons based on Evaluate and then appends the Username.
        /// </summary>
        private static List<ISchema> RepeatInactiveUserSpecificsSchema()
        {
            var panelContainer = new SchemaContainers(
                Gallerel.Libraries.Models.Generic.AutoFields.Types.ContainerType.accordion);

            var schemaList = new List<ISchema>
            {
                new SchemaInputAttrMsgs(
                    property: "Username",
                    fieldType: FieldType.text,
                    label: "User name",
                    description: "Specific User name to ",

                    attr: new AttributeRequired(),

                    msgs: new MessageRequired { Required = "User name is required" }),

                new SchemaCheckbox(
                    property: "Evaluate",
                    label: "Evaluate this user",
                    description: "When disabled (unchecked), the agent will NOT monitor this user logins in Dynamics CRM. This option per user is disabled by default"),
            };

            // Inside the nested repeat, $index is the user's position and $parent.$index is the
            // enclosing CRM entry's position, so for the second user of the first CRM the caption
            // reads DynamicCRMOnlines[0].InactiveUserSpecifics[1]. Exactly one of the two spans is
            // visible at a time because they test Evaluate and its negation.
            panelContainer.AddSchemaInContainer(
                containerId: "accordionInactiveUserSpecifics",
                containerName: "<span ng-show=\"!$AutoField.this.DynamicCRMOnlines[$parent.$index].InactiveUserSpecifics[$index].Evaluate\"><i class=\"far fa-fw fa-square\" title=\"User is NOT being evaluated\"></i></span><span ng-show=\"$AutoField.this.DynamicCRMOnlines[$parent.$index].InactiveUserSpecifics[$index].Evaluate\"><i class=\"far fa-fw fa-check-square\" title=\"User is being evaluated\"></i></span> Specific user: {{$AutoField.this.DynamicCRMOnlines[$parent.$index].InactiveUserSpecifics[$index].Username}}",
                schemaList);

            var addSchema = new List<ISchema>
            {
                panelContainer
            };
            return addSchema;

        }

        /// <summary>
        /// Fields of the Workflows/Processing steps tab: six checkboxes bound to WorkflowOptions,
        /// then four inputs tied to WorkflowOptions.Enabled, then two repeats of per-name
        /// overrides. Time spans are typed as text in days.hours:minutes:seconds form, so
        /// 7.12:30:59 means 7 days, 12 hours, 30 minutes and 59 seconds; HistorySize alone is a
        /// number field.
        /// </summary>
        private static List<ISchema> WorkflowSettings()
        {
            var addSchema = new List<ISchema>
            {
                new SchemaCheckbox(
                    property: "WorkflowOptions.Enabled",
                    label: "Enabled monitoring of workflows",
                    description: "When enabled, the agent will monitor workflows in Dynamics CRM. This option is enabled by default"),

                new SchemaCheckbox(
                    property: "WorkflowOptions.IncludeDraft",
                    label: "Include Draft workflows",
                    description: "When enabled, the agent will include workflows in state draft from Dynamics CRM. This option is enabled by default"),

                new SchemaCheckbox(
                    property: "WorkflowOptions.TimeEvaluateReadyWaitingForResources",
                    label: "Evaluate time for jobs in status waiting for resources",
                    description: "When enabled, the agent will evaluate longest allowed time waiting before raising an Warning or Error alert, This option is enabled by default"),

                new SchemaCheckbox(
                    property: "WorkflowOptions.TimeEvaluateSuspendedWaiting",
                    label: "Evaluate time for jobs in status suspended waiting",
                    description: "When enabled, the agent will evaluate longest allowed time waiting before raising an Warning or Error alert, This option is enabled by default"),

                new SchemaCheckbox(
                    property: "WorkflowOptions.ErrorFailedWorkflow",
                    label: "Evaluate failed workflows as error",
                    description: "When enabled, the agent will evaluate any failed workflow as Error, This option is enabled by default"),

                new SchemaCheckbox(
                    property: "WorkflowOptions.ErrorFailedProcessingStep",
                    label: "Evaluate failed processing step as error",
                    description: "When enabled, the agent will evaluate any failed processing step as Error, This option is disabled by default"),

                new SchemaInputAttrMsgs(
                    property: "WorkflowOptions.WarningTimeSpan",
                    fieldType: FieldType.text,
                    label: $"Warning Time Span",
                    description: "The longest allowed time span before Warning alert (days.hours:minutes:seconds e.g 7.12:30:59)",

                    attr:
                        new AttributeShowOnCheckbox(checkbox: "WorkflowOptions.Enabled"),

                    msgs: new MessageRequired { Required = "Warning Time Span is required" }),

                new SchemaInputAttrMsgs(
                    property: "WorkflowOptions.ErrorTimeSpan",
                    fieldType:FieldType.text,
                    label: $"Error Time Span",
                    description: "The longest allowed time span before Error alert (days.hours:minutes:seconds e.g 7.12:30:59)",

                    attr:
                        new AttributeShowOnCheckbox(checkbox: "WorkflowOptions.Enabled"),

                    msgs: new MessageRequired { Required = "Error Time Span is required" }),

                new SchemaInputAttrMsgs(
                    property: "WorkflowOptions.HistoryTimeSpan",
                    fieldType:FieldType.text,
                    label: $"History Time Span",
                    description: "The longest back in time to check for system job runs to list in the history for workflows (days.hours:minutes:seconds e.g 7.12:30:59). This setting will have impact on the size for saved data.",


                    attr:
                        new AttributeShowOnCheckbox(checkbox: "WorkflowOptions.Enabled"),

                    msgs: new MessageRequired { Required = "History Time Span is required" }),

                new SchemaInputAttrMsgs(
                    property: "WorkflowOptions.HistorySize",
                    fieldType:FieldType.number,
                    label: $"History Size",
                    description: "The max number of system job runs to list in the history for workflows",

                    attr:
                        new AttributeShowOnCheckbox(checkbox: "WorkflowOptions.Enabled"),

                    msgs: new MessageRequired { Required = "History Size is required" })
            };

            // Both repeats reuse RepeatWorkflowSpecificsSchema and WorkflowSpecificModel. Only the
            // property name, which also fills the container id and caption path, and the type word
            // shown in texts differ.
            var repeatsWorkflows =
                new SchemaRepeat(
                    property: "WorkflowSpecifics",
                    label: "Specific workflows",
                    description: "",
                    schema: RepeatWorkflowSpecificsSchema("WorkflowSpecifics", "workflow"),
                    modelTemplate: WorkflowSpecificModel());
            addSchema.Add(repeatsWorkflows);

            // The first argument must equal this repeat's property, because the item caption
            // indexes $AutoField.this.DynamicCRMOnlines[...] by that name.
            var repeatsProcessingSteps =
                new SchemaRepeat(
                    property: "ProcessingStepSpecifics",
                    label: "Specific processing steps",
                    description: "",
                    schema: RepeatWorkflowSpecificsSchema("ProcessingStepSpecifics", "processing step"),
                    modelTemplate: WorkflowSpecificModel());
            addSchema.Add(repeatsProcessingSteps);

            return addSchema;
        }

        /// <summary>
        /// Shared template for both specifics repeats: 8 hours to warning, 16 hours to error,
        /// ready-waiting evaluation on and suspended-waiting evaluation off.
        /// </summary>
        private static SpecificTime WorkflowSpecificModel()
        {
            return new SpecificTime
            {
                Name = "Name",
                WarningTimeSpan = new System.TimeSpan(8, 0, 0),
                ErrorTimeSpan = new System.TimeSpan(16, 0, 0),
                TimeEvaluateReadyWaitingForResources = true,
                TimeEvaluateSuspendedWaiting = false
            };
        }
       
        /// <summary>
        /// Builds the accordion item schema for a specifics repeat. The name argument goes into
        /// both the container id and the caption's binding path, while type appears only in visible
        /// text. Inner properties are relative to the current item, and Name and both time spans
        /// are marked required here rather than tied to a checkbox.
        /// </summary>
        private static List<ISchema> RepeatWorkflowSpecificsSchema(string name, string type)
        {
            var panelContainer = new SchemaContainers(
                Gallerel.Libraries.Models.Generic.AutoFields.Types.ContainerType.accordion);

            var schemaList = new List<ISchema>
            {
                new SchemaInputAttrMsgs(
                    property: "Name",
                    fieldType: FieldType.text,
                    label: "Name",
                    description: $"Name of the {type} for this specific",

                    attr:
                        new AttributeRequired { Required = true },

                    msgs: new MessageRequired { Required = "Name is required" }),

                new SchemaCheckbox(
                    property: "TimeEvaluateReadyWaitingForResources",
                    label: "Evaluate time for jobs in status waiting for resources",
                    description: "When enabled, the agent will evaluate longest allowed time waiting before raising an Warning or Error alert, This option is enabled by default"),

                new SchemaCheckbox(
                    property: "TimeEvaluateSuspendedWaiting",
                    label: "Evaluate time for jobs in status suspended waiting",
                    description: "When enabled, the agent will evaluate longest allowed time waiting before raising an Warning or Error alert, This option is enabled by default"),

                new SchemaInputAttrMsgs(
                    property: "WarningTimeSpan",
                    fieldType: FieldType.text,
                    label: $"Warning Time Span",
                    description: "The longest allowed time span before Warning alert (days.hours:minutes:seconds e.g 7.12:30:59)",

                    attr:
                        new AttributeRequired { Required = true },
                    msgs: new MessageRequired { Required = "Warning Time Span" }),

                new SchemaInputAttrMsgs(
                    property: "ErrorTimeSpan",
                    fieldType:FieldType.text,
                    label: $"Error Time Span",
                    description: "The longest allowed time span before Error alert (days.hours:minutes:seconds e.g 7.12:30:59)",

                    attr:
                        new AttributeRequired { Required = true },
                    msgs: new MessageRequired { Required = "Error Time Span" })
            };

            // In an interpolated string {{ yields one brace, so {{{{ yields the {{ the client
            // expects. For name WorkflowSpecifics and type workflow, the id is
            // accordionWorkflowSpecifics and the caption is Specific workflow:
            // {{$AutoField.this.DynamicCRMOnlines[$parent.$index].WorkflowSpecifics[$index].Name}}.
            panelContainer.AddSchemaInContainer(
                containerId: $"accordion{name}",
                containerName: $"Specific {type}: {{{{$AutoField.this.DynamicCRMOnlines[$parent.$index].{name}[$index].Name}}}}",
                schemaList);

            var addSchema = new List<ISchema>
            {
                panelContainer
            };
            return addSchema;

        }

        /// <summary>
        /// Fields of the License tab. One select chooses LicenseUsage.EvaluationType, and two pairs
        /// of number inputs both bind LicenseUsage.WarningLimit and LicenseUsage.ErrorLimit. The
        /// pairs differ only in the enum value passed to AttributeShowRequiredOnSelect and in their
        /// descriptions, so the same two stored limits are used whichever evaluation type is
        /// chosen.
        /// </summary>
        private static List<ISchema> LicenseSettings()
        {
            // (key*1) multiplies each key by 1 in the client expression, turning it into a number.
            // The dependent inputs instead pass the enum member cast to int and written as a
            // string, so a member whose value were 1 would be passed as "1".
            var addSchema = new List<ISchema>
            {
                new SchemaSelect(
                    property: "LicenseUsage.EvaluationType",
                    label: "Evaluation Type",
                    description: "The type of Evaluation for the license",
                    list: "(key*1) as value for (key,value) in $AutoField.values.LicenseEvaluationType")
            };

            // Used Limits
            addSchema.Add(
                new SchemaInputAttrMsgs(
                    property: "LicenseUsage.WarningLimit",
                    fieldType: FieldType.number,
                    label: $"Warning Limit",
                    description: "The max number of used licenses before an Warning alert is triggered",

                    attr:
                        new AttributeShowRequiredOnSelect(
                            select: "LicenseUsage.EvaluationType",
                            selectValue: ((int)LicenseEvaluationType.Used).ToString()),

                    msgs: new MessageRequired { Required = "Warning Limit is required" }));

            // Pairs with the warning limit above; both are keyed to the Used value and describe
            // maximum used licenses.
            addSchema.Add(
                new SchemaInputAttrMsgs(
                    property: "LicenseUsage.ErrorLimit",
                    fieldType:FieldType.number,
                    label: $"Error Limit",
                    description: "The max number of used licenses before an Error alert is triggered",

                    attr:
                        new AttributeShowRequiredOnSelect(
                            select: "LicenseUsage.EvaluationType",
                            selectValue: ((int)LicenseEvaluationType.Used).ToString()),

                    msgs: new MessageRequired { Required = "Error Limit is required" }));

            // Free Limits
            addSchema.Add(
                new SchemaInputAttrMsgs(
                    property: "LicenseUsage.WarningLimit",
                    fieldType: FieldType.number,
                    label: $"Warning Limit",
                    description: "The min number of free licenses before an Warning alert is triggered",

                    attr:
                        new AttributeShowRequiredOnSelect(
                            select: "LicenseUsage.EvaluationType",
                            selectValue:((int) LicenseEvaluationType.Free).ToString()),

                    msgs: new MessageRequired { Required = "Warning Limit is required" }));

            // Second pair, keyed to Free; it describes minimum free licenses rather than maximum
            // used ones.
            addSchema.Add(
                new SchemaInputAttrMsgs(
                    property: "LicenseUsage.ErrorLimit",
                    fieldType:FieldType.number,
                    label: $"Error Limit",
                    description: "The min number of free licenses before an Error alert is triggered",

                    attr:
                        new AttributeShowRequiredOnSelect(
                            select: "LicenseUsage.EvaluationType",
                            selectValue:((int) LicenseEvaluationType.Free).ToString()),

                    msgs: new MessageRequired { Required = "Error Limit is required" }));

            // Five schemas in all: the select plus both limit pairs.
            return addSchema;
        }

        /// <summary>
        /// Fields of the Connection tab, bound to the current CRM entry's top-level properties. All
        /// four carry Required = true with a message, and Password uses FieldType.password. Name
        /// also feeds the accordion caption built in RepeatDynamicsCRMsSchema.
        /// </summary>
        private static List<ISchema> ConnectionSettings()
        {
            var addSchema = new List<ISchema>
            {
                new SchemaInputAttrMsgs(
                    property: "Name",
                    fieldType: FieldType.text,
                    label: "Name",
                    description: "Display name is used to create the Application within the Monitor Views. A change of this property requires an update of Monitor Views for this server.",

                    attr:
                        new AttributeRequired { Required = true },

                    msgs: new MessageRequired { Required = "Name is required" }),
                new SchemaInputAttrMsgs(
                    property: "OrganizationUri",
                    fieldType: FieldType.text,
                    label: "Uri",
                    description: "https://[YOURNAME].api.crm4.dynamics.com",

                    attr:
                        new AttributeRequired { Required = true },

                    msgs: new MessageRequired { Required = "Uri is required" }),

                new SchemaInputAttrMsgs(
                    property: "Username",
                    fieldType: FieldType.text,
                    label: "User name",
                    description: "User name for account to login with Dynamics",

                    attr:
                        new AttributeRequired { Required = true },

                    msgs: new MessageRequired { Required = "User name is required" }),

                new SchemaInputAttrMsgs(
                    property: "Password",
                    fieldType: FieldType.password,
                    label: "Password",
                    description: "Password for account to login with Dynamics",

                    attr: new AttributeRequired { Required = true },

                    msgs: new MessageRequired { Required = "Password is required" })
            };

            return addSchema;
        }
    }
}
