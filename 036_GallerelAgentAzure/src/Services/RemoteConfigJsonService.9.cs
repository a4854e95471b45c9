/*
 * Builds the settings form for function-app monitoring and for key-vault expiry monitoring as
 * plain schema objects, each returned as a one-element list holding a tabs container. For
 * functions, two accordion containers are built first, so the repeat fields on the later tabs can
 * embed them as the per-item layout for exclude filters and for named function overrides.
 * Checkboxes in the same form drive which fields show: the Azure Monitoring checkbox appears only
 * while monitoring is enabled, and per-function thresholds hide when a function uses global
 * thresholds. Both methods are static and keep no state, so each call yields a new, independent
 * schema tree.
 */
using System.Collections.Generic;

using Gallerel.Agent.Azure.Settings.Functions;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;

namespace Gallerel.Agent.Azure.Services
{
    public partial class RemoteConfigJsonService : IRemoteConfigJsonService
    {
        /// <summary>
        /// Fields on the tabs carry the "Functions." prefix, while fields inside the accordions use
        /// bare names such as "Filter" or "Name" because they bind to each repeated item. The
        /// accordion labels rebuild the full path, with $parent.$index as the subscription position
        /// and $index as the item position, so those labels expect this schema to be rendered
        /// within a repeat over Settings.Monitoring.Subscriptions.
        /// </summary>
        static List<ISchema> SettingsFunctionsUI()
        {
            // Accordion with RegEx exclude filters
            var excludeFiltersAccordion = new SchemaContainersWithTestId(containerType: ContainerType.Accordion, containerId: "Gallerel.Agent.Azure-functions-excludefilters-accordion");
            // Each exclude filter gets one accordion section, and its header interpolates the
            // item's current Filter text so an operator can see each pattern while the section is
            // collapsed. Enabled lets a pattern stay in the list but be switched off. Filter is
            // required, so an empty pattern fails validation with the default required message.
            excludeFiltersAccordion.AddSchemaInContainer(
                tabId: "accordion-excludefilter",
                label: "<span><i class=\"far fa-fw fa-filter\" title=\"Exclude Filter\"></i></span> Filter: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].Functions.ExcludeFilters[$index].Filter}}",
                schemaContainers: [
                        new SchemaCheckboxOverrideWithTestId("Enabled", "Enabled", "When checked, this RegEx is in use", testId: "Gallerel.Agent.Azure-functions-excludefilter-enabled"),
                        new SchemaInputAttrMsgsWithTestId("Filter", FieldType.Text, "Filter expression", "RegEx filter used to match function names",
                            new AttributeRequired() { Required = true }, new MessageRequired(), "Gallerel.Agent.Azure-functions-excludefilter-filter")
                    ]);

            // Accordion with specific functions
            var specificFunctionsAccordion = new SchemaContainersWithTestId(containerType: ContainerType.Accordion, containerId: "Gallerel.Agent.Azure-functions-specificfunctions-accordion");
            // Name, WebSite and ResourceGroupName are required, while Description and
            // ClearDateTimeUTC are optional free text. The lookback select and every threshold
            // carry AttributeHideOnCheckbox("UseGlobalThresholds"), so ticking that box hides the
            // whole override block and leaves only the identifying fields. The lookback option
            // expression multiplies each key by 1, which in JavaScript turns a string key into a
            // number, so the stored value is numeric. Per the descriptions, a threshold of -1
            // disables that one check; for example, MaxExecutionCountError set to -1 turns off
            // only the upper error bound.
            specificFunctionsAccordion.AddSchemaInContainer(
                tabId: "accordion-specificfunction",
                label: "<span><i class=\"far fa-fw fa-bolt\" title=\"Function\"></i></span> Function: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].Functions.SpecificFunctions[$index].Name}}",
                schemaContainers: [
                        new SchemaInputAttrMsgsWithTestId("Name", FieldType.Text, "Name", "The name of the Azure function (note: case sensitive)",
                            new AttributeRequired() { Required = true }, new MessageRequired(), "Gallerel.Agent.Azure-functions-function-name"),

                        new SchemaInputAttrMsgsWithTestId("WebSite", FieldType.Text, "Web Site Name", "The name of the Web Site with the specified function",
                            new AttributeRequired() { Required = true }, new MessageRequired(), "Gallerel.Agent.Azure-functions-function-website"),

                        new SchemaInputAttrMsgsWithTestId("ResourceGroupName", FieldType.Text, "Resource Group Name", "The name of the Resource Group with the specified Web Site",
                            new AttributeRequired() { Required = true }, new MessageRequired(), "Gallerel.Agent.Azure-functions-function-resourcegroupname"),

                        new SchemaInputAttrMsgsWithTestId("Description", FieldType.textarea, "Description", "User-friendly description for this configuration",
                            new AttributeRequired() { Required = false }, new MessageRequired(), "Gallerel.Agent.Azure-functions-function-description"),

                        new SchemaInputAttrMsgsWithTestId("ClearDateTimeUTC", FieldType.Text, "Clear DateTime (UTC)", "The date time in UTC format to ignore functions that has previously failed (the look back time span will supersede this value if too long time has passed)",
                            new AttributeRequired() { Required = false }, new MessageRequired(), "Gallerel.Agent.Azure-functions-function-cleardatetimeutc"),

                        new SchemaCheckboxOverrideWithTestId("UseGlobalThresholds", "Use global thresholds", "When checked, the monitoring thresholds uses the global settings", testId: "Gallerel.Agent.Azure-functions-function-useglobalthresholds"),

                        new SchemaSelectAttr("LookbackTimeSpan", "Lookback time period", "The time period to look back for Azure function execution KPIs", "(key*1) as value for (key,value) in $AutoField.values.LookbackTimeSpanList",
                            new AttributeHideOnCheckbox("UseGlobalThresholds")),

                        new SchemaInputAttrMsgsWithTestId("MinExecutionCountWarning", FieldType.number, "Min execution count - Warning", "Warning threshold for the minimum number of executions in period (set value -1 to disable this check)",
                            new AttributeHideOnCheckbox("UseGlobalThresholds"), new MessageRequired() { Required = "Min execution count (Warning) is required" }, "Gallerel.Agent.Azure-functions-function-minexeccountwarning"),

                        new SchemaInputAttrMsgsWithTestId("MinExecutionCountError", FieldType.number,"Min execution count - Error", "Error threshold for the minimum number of executions in period (set value -1 to disable this check)",
                            new AttributeHideOnCheckbox("UseGlobalThresholds"), new MessageRequired() { Required = "Min execution count (Error) is required"}, "Gallerel.Agent.Azure-functions-function-minexeccounterror"),

                        new SchemaInputAttrMsgsWithTestId("MaxExecutionCountWarning", FieldType.number, "Max execution count - Warning", "Warning threshold for the maximum number of executions in period (set value -1 to disable this check)",
                            new AttributeHideOnCheckbox("UseGlobalThresholds"), new MessageRequired() { Required = "Max execution count (Warning) is required" }, "Gallerel.Agent.Azure-functions-function-maxexeccountwarning"),

                        new SchemaInputAttrMsgsWithTestId("MaxExecutionCountError", FieldType.number, "Max execution count - Error", "Error threshold for the maximum number of executions in period (set value -1 to disable this check)",
                            new AttributeHideOnCheckbox("UseGlobalThresholds"), new MessageRequired() { Required = "Max execution count (Error) is required" }, "Gallerel.Agent.Azure-functions-function-maxexeccounterror"),

                        new SchemaInputAttrMsgsWithTestId("DurationWarning", FieldType.number, "Duration - Warning", "The longest allowed run duration for the function in milliseconds (set value -1 to disable this check)",
                            new AttributeHideOnCheckbox("UseGlobalThresholds"), new MessageRequired() { Required = "Duration (Warning) is required" }, "Gallerel.Agent.Azure-functions-function-durationwarning"),

                        new SchemaInputAttrMsgsWithTestId("DurationError", FieldType.number, "Duration - Error", "The longest allowed run duration for the function in milliseconds (set value -1 to disable this check)",
                            new AttributeHideOnCheckbox("UseGlobalThresholds"), new MessageRequired(){ Required = "Duration (Error) is required" }, "Gallerel.Agent.Azure-functions-function-durationerror")
                    ]);

            // The tabs are added as General, Thresholds, Exclude Filters and Specific Functions.
            // The two accordions built above must already exist when the last two tabs reference
            // them.
            var functionsTabs = new SchemaContainersWithTestId(containerType: ContainerType.Tabs, containerId: "Gallerel.Agent.Azure-functions-tabs");

            // Functions.Enabled is the main switch. AzureMonitoringIsEnabled is rendered as a
            // checkbox through the input schema type rather than the checkbox override type. It
            // shows only while Functions.Enabled is checked, so threshold-based monitoring cannot
            // be toggled while function monitoring is off.
            functionsTabs.AddSchemaInContainer(
                tabId: "tabGeneral",
                label: @"<i class=""far fa-fw fa-gear""></i> General",
                schemaContainers: [
                        new SchemaCheckboxOverrideWithTestId("Functions.Enabled", "Enable monitoring of Functions", "When checked, Function for enabled Web Site(s) will be monitored", testId: "Gallerel.Agent.Azure-functions-enabled"),

                        new SchemaInputAttrMsgsWithTestId("Functions.AzureMonitoringIsEnabled", FieldType.Checkbox, "Azure Monitoring is Enabled (enables the threshold based Monitoring)", "When checked, Monitoring uses the logs from Azure Monitoring (Application Insights).",
                            new AttributeShowOnCheckbox("Functions.Enabled"), new MessageRequired(), "Gallerel.Agent.Azure-functions-azuremonitoringisenabled"),

                        new SchemaInputAttrMsgsWithTestId("Functions.Description", FieldType.textarea, "Description", "User-friendly description for this function configuration",
                            new AttributeRequired() { Required = false }, new MessageRequired(), "Gallerel.Agent.Azure-functions-description")
                    ]);

            // These global thresholds mirror the per-function set, but they are keyed to the
            // Functions.AzureMonitoringIsEnabled checkbox through AttributeShowRequiredOnCheckbox
            // with a false argument, rather than hidden by UseGlobalThresholds. The lookback
            // select here is a plain SchemaSelect with no attribute, so it stays visible whatever
            // the checkboxes hold. Each input names its own required message; for example, a
            // missing DurationError shows "Duration (Error) is required". Every description states
            // the same -1 value for disabling a check.
            functionsTabs.AddSchemaInContainer(
                tabId: "tabThresholds",
                label: @"<i class=""far fa-fw fa-square-sliders""></i> Thresholds",
                schemaContainers: [
                        new SchemaSelect("Functions.LookbackTimeSpan", "Lookback time period", "The time period to look back for Azure function execution KPIs", "(key*1) as value for (key,value) in $AutoField.values.LookbackTimeSpanList"),

                        new SchemaInputAttrMsgsWithTestId("Functions.MinExecutionCountWarning", FieldType.number, "Min execution count - Warning", "Warning threshold for the minimum number of executions in period (set value -1 to disable this check)",
                            new AttributeShowRequiredOnCheckbox("Functions.AzureMonitoringIsEnabled", false), new MessageRequired() { Required = "Min execution count (Warning) is required" }, "Gallerel.Agent.Azure-functions-minexeccountwarning"),

                        new SchemaInputAttrMsgsWithTestId("Functions.MinExecutionCountError", FieldType.number, "Min execution count - Error", "Error threshold for the minimum number of executions in period (set value -1 to disable this check)",
                            new AttributeShowRequiredOnCheckbox("Functions.AzureMonitoringIsEnabled", false), new MessageRequired() { Required = "Min execution count (Error) is required" }, "Gallerel.Agent.Azure-functions-minexeccounterror"),

                        new SchemaInputAttrMsgsWithTestId("Functions.MaxExecutionCountWarning", FieldType.number, "Max execution count - Warning", "Warning threshold for the maximum number of executions in period (set value -1 to disable this check)",
                            new AttributeShowRequiredOnCheckbox("Functions.AzureMonitoringIsEnabled", false), new MessageRequired() { Required = "Max execution count (Warning) is required" }, "Gallerel.Agent.Azure-functions-maxexeccountwarning"),

                        new SchemaInputAttrMsgsWithTestId("Functions.MaxExecutionCountError", FieldType.number, "Max execution count - Error", "Error threshold for the maximum number of executions in period (set value -1 to disable this check)",
                            new AttributeShowRequiredOnCheckbox("Functions.AzureMonitoringIsEnabled", false), new MessageRequired() { Required = "Max execution count (Error) is required" }, "Gallerel.Agent.Azure-functions-maxexeccounterror"),

                        new SchemaInputAttrMsgsWithTestId("Functions.DurationWarning", FieldType.number, "Duration - Warning", "The longest allowed run duration for the function in milliseconds (set value -1 to disable this check)",
                            new AttributeShowRequiredOnCheckbox("Functions.AzureMonitoringIsEnabled", false), new MessageRequired() { Required = "Duration (Warning) is required" }, "Gallerel.Agent.Azure-functions-durationwarning"),

                        new SchemaInputAttrMsgsWithTestId("Functions.DurationError", FieldType.number, "Duration - Error", "The longest allowed run duration for the function in milliseconds (set value -1 to disable this check)",
                            new AttributeShowRequiredOnCheckbox("Functions.AzureMonitoringIsEnabled", false), new MessageRequired() { Required = "Duration (Error) is required" }, "Gallerel.Agent.Azure-functions-durationerror")
                    ]);

            // SchemaRepeat for Functions.ExcludeFilters (regex exclusion filters)
            functionsTabs.AddSchemaInContainer(
                tabId: "tabExcludeFilters",
                label: @"<i class=""far fa-filter""></i> Exclude Filters",
                schemaContainers: [
                        new SchemaRepeatWithTestId(
                            name: "Functions.ExcludeFilters",
                            label: "Function exclusion filter",
                            description: "The list of RegEx expressions in use to exclude Azure Functions from Monitoring",
                            schemaContainers: [excludeFiltersAccordion], // accordion with RegEx
                            value: new FunctionExcludeFilter(), // sample
                            testId: "Gallerel.Agent.Azure-functions-repeat-excludefilters")
                    ]);

            // SchemaRepeat for Functions.SpecificFunctions (tab)
            functionsTabs.AddSchemaInContainer(
                tabId: "tabSpecificFunctions",
                label: @"<i class=""far fa-list-alt""></i> Specific Functions",
                schemaContainers: [
                        new SchemaRepeatWithTestId(
                            name: "Functions.SpecificFunctions",
                            label: "Specific Functions",
                            description: "Specific monitoring thresholds for named functions",
                            schemaContainers: [specificFunctionsAccordion], // accordion
                            value: new SpecificFunctionConfiguration(),
                            testId: "Gallerel.Agent.Azure-functions-repeat-specificfunctions")
                    ]);

            // Only the tabs container is returned. The accordions reach the form solely through
            // the two repeats that embed them.
            return [functionsTabs];
        }

        /// <summary>
        /// Key-vault settings follow the same two-tab layout as functions but have no repeats or
        /// accordions. No checkbox controls whether the day limits are shown.
        /// </summary>
        static List<ISchema> SettingsKeyVaultsUI()
        {
            // The tab ids tabGeneral and tabThresholds repeat those of the functions container.
            // The two sets sit in separate containers with distinct container ids and test ids.
            var keyVaultsTabs = new SchemaContainersWithTestId(containerType: ContainerType.Tabs, containerId: "Gallerel.Agent.Azure-keyvaults-tabs");

            // KeyVault.Enabled turns monitoring on and the description is optional. Unlike the
            // functions General tab, no field here is shown or hidden by the enable checkbox.
            keyVaultsTabs.AddSchemaInContainer(
                tabId: "tabGeneral",
                label: @"<i class=""far fa-fw fa-gear""></i> General",
                schemaContainers: [
                    new SchemaCheckboxOverrideWithTestId("KeyVault.Enabled", "Enable monitoring of Key Vault", "When checked, Monitoring of Azure Key Vault is enabled, otherwise it is not.", testId: "Gallerel.Agent.Azure-keyvault-enabled"),
                    new SchemaInputAttrMsgsWithTestId("KeyVault.Description", FieldType.textarea, "Description", "The user-friendly description for this Key Vault configuration",
                        new AttributeRequired() { Required = false }, new MessageRequired(), "Gallerel.Agent.Azure-keyvault-description"),
                    ]);

            // Both limits are required integers held to 1 through 365 days by
            // AttributeRequiredMaxMin, so 0, negative values and 366 fail validation. Unlike the
            // function thresholds, there is no -1 value for disabling a check. The schema sets no
            // order between the two limits: a warning of 30 days with an error of 60 days passes,
            // as does the reverse.
            keyVaultsTabs.AddSchemaInContainer(
                tabId: "tabThresholds",
                label: @"<i class=""far fa-fw fa-square-sliders""></i> Thresholds",
                schemaContainers: [
                    new SchemaInputAttrMsgsWithTestId("KeyVault.WarningLimit", FieldType.number, "Expiry Warning", "The number of days in advance of the expiry of the Key Vault to raise the warning alert",
                        new AttributeRequiredMaxMin() { Max = 365, Min = 1 }, new MessageRequired() { Required = "Key Vault Warning limit must be set" }, "Gallerel.Agent.Azure-keyvault-warninglimit"),

                    new SchemaInputAttrMsgsWithTestId("KeyVault.ErrorLimit", FieldType.number, "Expiry Error", "The number of days in advance of the expiry of the Key Vault to raise the error alert",
                        new AttributeRequiredMaxMin() { Max = 365, Min = 1 }, new MessageRequired() { Required = "Key Vault Error limit must be set" }, "Gallerel.Agent.Azure-keyvault-errorlimit"),
                ]);

            // As with the functions method, the caller receives a one-element list holding only
            // the tabs container.
            return [keyVaultsTabs];
        }
    }
}
