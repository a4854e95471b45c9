/*
 * Builds the form schemas for the Functions and Key Vault sections of the Azure agent's remote
 * configuration, as two static methods of the partial RemoteConfigJsonService. Each method
 * assembles tab and accordion container schemas filled with field schemas whose dotted names bind
 * to settings properties, and returns a one-element list holding its top-level tabs container. In
 * the Functions form, the accordion item templates for exclude filters and specific functions are
 * built first and then handed to repeat schemas, so each list entry in the settings gets its own
 * panel. Every field carries a test id string for locating it in the rendered page.
 */
using System.Collections.Generic;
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
        /// Builds the Functions form. Field names inside the accordion item templates (Enabled,
        /// Filter, Name and so on) are plain property names because they are resolved against one
        /// list element at a time. Field names placed directly in the tabs container carry the
        /// Functions. prefix.
        /// </summary>
        static List<ISchema> SettingsFunctionsUI()
        {
            // Item template for a single exclude filter entry. On its own it binds to nothing; it
            // only takes effect once it is passed to the Functions.ExcludeFilters repeat in the
            // Exclude Filters tab.
            SchemaContainersWithTestId schemaExcludeFilter = new(ContainerType.Accordion, "Gallerel.Agent.Azure-functions-excludefilters-accordion");

            // The panel title interpolates the filter text. $parent.$index selects the enclosing
            // subscription and $index selects the filter within it, so the second filter of the
            // first subscription reads Subscriptions[0].Functions.ExcludeFilters[1].Filter. Filter
            // is marked required with a default required message, and Enabled is a plain checkbox.
            schemaExcludeFilter.AddSchemaInContainer("accordion-excludefilter", "<span><i class=\"far fa-fw fa-filter\" title=\"Exclude Filter\"></i></span> Filter: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].Functions.ExcludeFilters[$index].Filter}}", [
            new SchemaCheckboxOverrideWithTestId("Enabled", "Enabled", "When checked, this RegEx is in use", "Gallerel.Agent.Azure-functions-excludefilter-enabled"),
            new SchemaInputAttrMsgsWithTestId("Filter", FieldType.Text, "Filter expression", "RegEx filter used to match function names", new AttributeRequired { Required = true }, new MessageRequired(), "Gallerel.Agent.Azure-functions-excludefilter-filter")
        ]);

            // Item template for a single specific-function entry, used by the
            // Functions.SpecificFunctions repeat in the Specific Functions tab. Its title shows
            // the entry's Name in the same way the exclude filter title shows its Filter.
            SchemaContainersWithTestId schemaSpecificFunction = new(ContainerType.Accordion, "Gallerel.Agent.Azure-functions-specificfunctions-accordion");
            SchemaContainersWithTestId schemaFunctionsTabs = new(ContainerType.Tabs, "Gallerel.Agent.Azure-functions-function-thresholds-tabs");

            // Name, WebSite and ResourceGroupName are required, while Description and
            // ClearDateTimeUTC are not. The seven fields from LookbackTimeSpan onward carry
            // AttributeHideOnCheckbox("UseGlobalThresholds"), so checking that box hides the
            // per-function values. For the count and duration fields, -1 disables the check, as
            // their help text says. The lookback option value is key*1, which turns the list key
            // into a number, for example key "30" is stored as 30.
            schemaSpecificFunction.AddSchemaInContainer("accordion-specificfunction", "<span><i class=\"far fa-fw fa-bolt\" title=\"Function\"></i></span> Function: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].Functions.SpecificFunctions[$index].Name}}", [
            new SchemaInputAttrMsgsWithTestId("Name", FieldType.Text, "Name", "The name of the Azure function (note: case sensitive)", new AttributeRequired { Required = true }, new MessageRequired(), "Gallerel.Agent.Azure-functions-function-name"),
            new SchemaInputAttrMsgsWithTestId("WebSite", FieldType.Text, "Web Site Name", "The name of the Web Site with the specified function", new AttributeRequired { Required = true }, new MessageRequired(), "Gallerel.Agent.Azure-functions-function-website"),
            new SchemaInputAttrMsgsWithTestId("ResourceGroupName", FieldType.Text, "Resource Group Name", "The name of the Resource Group with the specified Web Site", new AttributeRequired { Required = true }, new MessageRequired(), "Gallerel.Agent.Azure-functions-function-resourcegroupname"),
            new SchemaInputAttrMsgsWithTestId("Description", FieldType.textarea, "Description", "User-friendly description for this configuration", new AttributeRequired { Required = false }, new MessageRequired(), "Gallerel.Agent.Azure-functions-function-description"),
            new SchemaInputAttrMsgsWithTestId("ClearDateTimeUTC", FieldType.Text, "Clear DateTime (UTC)", "The date time in UTC format to ignore functions that has previously failed (the look back time span will supersede this value if too long time has passed)", new AttributeRequired { Required = false }, new MessageRequired(), "Gallerel.Agent.Azure-functions-function-cleardatetimeutc"),
            new SchemaCheckboxOverrideWithTestId("UseGlobalThresholds", "Use global thresholds", "When checked, the monitoring thresholds uses the global settings", "Gallerel.Agent.Azure-functions-function-useglobalthresholds"),
            new SchemaSelectAttr("LookbackTimeSpan", "Lookback time period", "The time period to look back for Azure function execution KPIs", "(key*1) as value for (key,value) in $AutoField.values.LookbackTimeSpanList", new AttributeHideOnCheckbox("UseGlobalThresholds")),
            new SchemaInputAttrMsgsWithTestId("MinExecutionCountWarning", FieldType.Number, "Min execution count - Warning", "Warning threshold for the minimum number of executions in period (set value -1 to disable this check)", new AttributeHideOnCheckbox("UseGlobalThresholds"), new MessageRequired { Required = "Min execution count (Warning) is required" }, "Gallerel.Agent.Azure-functions-function-minexeccountwarning"),
            new SchemaInputAttrMsgsWithTestId("MinExecutionCountError", FieldType.Number, "Min execution count - Error", "Error threshold for the minimum number of executions in period (set value -1 to disable this check)", new AttributeHideOnCheckbox("UseGlobalThresholds"), new MessageRequired { Required = "Min execution count (Error) is required" }, "Gallerel.Agent.Azure-functions-function-minexeccounterror"),
            new SchemaInputAttrMsgsWithTestId("MaxExecutionCountWarning", FieldType.Number, "Max execution count - Warning", "Warning threshold for the maximum number of executions in period (set value -1 to disable this check)", new AttributeHideOnCheckbox("UseGlobalThresholds"), new MessageRequired { Required = "Max execution count (Warning) is required" }, "Gallerel.Agent.Azure-functions-function-maxexeccountwarning"),
            new SchemaInputAttrMsgsWithTestId("MaxExecutionCountError", FieldType.Number, "Max execution count - Error", "Error threshold for the maximum number of executions in period (set value -1 to disable this check)", new AttributeHideOnCheckbox("UseGlobalThresholds"), new MessageRequired { Required = "Max execution count (Error) is required" }, "Gallerel.Agent.Azure-functions-function-maxexeccounterror"),
            new SchemaInputAttrMsgsWithTestId("DurationWarning", FieldType.Number, "Duration - Warning", "The longest allowed run duration for the function in milliseconds (set value -1 to disable this check)", new AttributeHideOnCheckbox("UseGlobalThresholds"), new MessageRequired { Required = "Duration (Warning) is required" }, "Gallerel.Agent.Azure-functions-function-durationwarning"),
            new SchemaInputAttrMsgsWithTestId("DurationError", FieldType.Number, "Duration - Error", "The longest allowed run duration for the function in milliseconds (set value -1 to disable this check)", new AttributeHideOnCheckbox("UseGlobalThresholds"), new MessageRequired { Required = "Duration (Error) is required" }, "Gallerel.Agent.Azure-functions-function-durationerror"),
        ]);

            // Top-level tabs container and the only schema this method returns. Both accordion
            // templates reach the output only through the repeat schemas added to its tabs.
            SchemaContainersWithTestId schemaTabs = new(ContainerType.Tabs, "Gallerel.Agent.Azure-functions-tabs");
            // General tab. AzureMonitoringIsEnabled is a checkbox-typed input that
            // AttributeShowOnCheckbox ties to Functions.Enabled, so it appears only once
            // monitoring of Functions is switched on.
            schemaTabs.AddSchemaInContainer("tabGeneral", "<i class=\"far fa-fw fa-gear\"></i> General", [
            new SchemaCheckboxOverrideWithTestId("Functions.Enabled", "Enable monitoring of Functions", "When checked, Function for enabled Web Site(s) will be monitored", "Gallerel.Agent.Azure-functions-enabled"),
            new SchemaInputAttrMsgsWithTestId("Functions.AzureMonitoringIsEnabled", FieldType.Checkbox, "Azure Monitoring is Enabled (enables the threshold based Monitoring)", "When checked, Monitoring uses the logs from Azure Monitoring (Application Insights).", new AttributeShowOnCheckbox("Functions.Enabled"), new MessageRequired(), "Gallerel.Agent.Azure-functions-azuremonitoringisenabled"),
            new SchemaInputAttrMsgsWithTestId("Functions.Description", FieldType.textarea, "Description", "User-friendly description for this function configuration", new AttributeRequired { Required = false }, new MessageRequired(), "Gallerel.Agent.Azure-functions-description")
        ]);

            // Thresholds tab holding the function-level values whose labels and help text match
            // the per-function fields hidden by UseGlobalThresholds. The lookback select has no
            // attribute, so its display is not tied to any checkbox. Each of the six count and
            // duration fields is tied to the Functions.AzureMonitoringIsEnabled checkbox through
            // AttributeShowRequiredOnCheckbox, with false as the second argument, and each has its
            // own required message. Durations are in milliseconds.
            schemaTabs.AddSchemaInContainer("tabThresholds", "<i class=\"far fa-fw fa-square-sliders\"></i> Thresholds", [
            new SchemaSelect("Functions.LookbackTimeSpan", "Lookback time period", "The time period to look back for Azure function execution KPIs", "(key*1) as value for (key,value) in $AutoField.values.LookbackTimeSpanList"),
            new SchemaInputAttrMsgsWithTestId("Functions.MinExecutionCountWarning", FieldType.Number, "Min execution count - Warning", "Warning threshold for the minimum number of executions in period (set value -1 to disable this check)", new AttributeShowRequiredOnCheckbox("Functions.AzureMonitoringIsEnabled", false), new MessageRequired { Required = "Min execution count (Warning) is required" }, "Gallerel.Agent.Azure-functions-minexeccountwarning"),
            new SchemaInputAttrMsgsWithTestId("Functions.MinExecutionCountError", FieldType.Number, "Min execution count - Error", "Error threshold for the minimum number of executions in period (set value -1 to disable this check)", new AttributeShowRequiredOnCheckbox("Functions.AzureMonitoringIsEnabled", false), new MessageRequired { Required = "Min execution count (Error) is required" }, "Gallerel.Agent.Azure-functions-minexeccounterror"),
            new SchemaInputAttrMsgsWithTestId("Functions.MaxExecutionCountWarning", FieldType.Number, "Max execution count - Warning", "Warning threshold for the maximum number of executions in period (set value -1 to disable this check)", new AttributeShowRequiredOnCheckbox("Functions.AzureMonitoringIsEnabled", false), new MessageRequired { Required = "Max execution count (Warning) is required" }, "Gallerel.Agent.Azure-functions-maxexeccountwarning"),
            new SchemaInputAttrMsgsWithTestId("Functions.MaxExecutionCountError", FieldType.Number, "Max execution count - Error", "Error threshold for the maximum number of executions in period (set value -1 to disable this check)", new AttributeShowRequiredOnCheckbox("Functions.AzureMonitoringIsEnabled", false), new MessageRequired { Required = "Max execution count (Error) is required" }, "Gallerel.Agent.Azure-functions-maxexeccounterror"),
            new SchemaInputAttrMsgsWithTestId("Functions.DurationWarning", FieldType.Number, "Duration - Warning", "The longest allowed run duration for the function in milliseconds (set value -1 to disable this check)", new AttributeShowRequiredOnCheckbox("Functions.AzureMonitoringIsEnabled", false), new MessageRequired { Required = "Duration (Warning) is required" }, "Gallerel.Agent.Azure-functions-durationwarning"),
            new SchemaInputAttrMsgsWithTestId("Functions.DurationError", FieldType.Number, "Duration - Error", "The longest allowed run duration for the function in milliseconds (set value -1 to disable this check)", new AttributeShowRequiredOnCheckbox("Functions.AzureMonitoringIsEnabled", false), new MessageRequired { Required = "Duration (Error) is required" }, "Gallerel.Agent.Azure-functions-durationerror"),
        ]);

            // Repeat over Functions.ExcludeFilters, rendering each element with the exclude filter
            // accordion built above. A new FunctionExcludeFilter instance is passed to the repeat
            // together with that template.
            schemaTabs.AddSchemaInContainer("tabExcludeFilters", "<i class=\"far fa-filter\"></i> Exclude Filters", [
            new SchemaRepeatWithTestId("Functions.ExcludeFilters", "Function exclusion filter", "The list of RegEx expressions in use to exclude Azure Functions from Monitoring", [schemaExcludeFilter], new Settings.Functions.FunctionExcludeFilter(), "Gallerel.Agent.Azure-functions-repeat-excludefilters")
        ]);

            // Repeat over Functions.SpecificFunctions, rendering each element with the
            // specific-function accordion. A new SpecificFunctionConfiguration instance is passed
            // to the repeat in the same way as the exclude filter repeat.
            schemaTabs.AddSchemaInContainer("tabSpecificFunctions", "<i class=\"far fa-list-alt\"></i> Specific Functions", [
            new SchemaRepeatWithTestId("Functions.SpecificFunctions", "Specific Functions", "Specific monitoring thresholds for named functions", [schemaSpecificFunction], new Settings.Functions.SpecificFunctionConfiguration(), "Gallerel.Agent.Azure-functions-repeat-specificfunctions"),
        ]);

            // Returns a single-element list. Callers therefore receive one tabs container, and
            // every field is nested somewhere below it.
            return [schemaTabs];
        }

        /// <summary>
        /// Builds the Key Vault form. It has two tabs, no accordion templates and no repeats, and
        /// every field name carries the KeyVault. prefix.
        /// </summary>
        static List<ISchema> SettingsKeyVaultsUI()
        {
            // Top-level tabs container for the Key Vault form, returned as the only element of the
            // list.
            SchemaContainersWithTestId schemaTabs = new(ContainerType.Tabs, "Gallerel.Agent.Azure-keyvaults-tabs");
            // General tab with the enable checkbox and an optional description. The description
            // still gets a default MessageRequired, as the other optional description fields do.
            schemaTabs.AddSchemaInContainer("tabGeneral", "<i class=\"far fa-fw fa-gear\"></i> General", [
            new SchemaCheckboxOverrideWithTestId("KeyVault.Enabled", "Enable monitoring of Key Vault", "When checked, Monitoring of Azure Key Vault is enabled, otherwise it is not.", "Gallerel.Agent.Azure-keyvault-enabled"),
            new SchemaInputAttrMsgsWithTestId("KeyVault.Description", FieldType.textarea, "Description", "The user-friendly description for this Key Vault configuration", new AttributeRequired { Required = false }, new MessageRequired(), "Gallerel.Agent.Azure-keyvault-description"),
        ]);

            // Both limits count days before the Key Vault expiry. AttributeRequiredMaxMin makes
            // each one required and bounds it from 1 to 365, so 30 is accepted while 0 or 400
            // falls outside the range. Each limit has its own required message.
            schemaTabs.AddSchemaInContainer("tabThresholds", "<i class=\"far fa-fw fa-square-sliders\"></i> Thresholds", [
            new SchemaInputAttrMsgsWithTestId("KeyVault.WarningLimit", FieldType.Number, "Expiry Warning", "The number of days in advance of the expiry of the Key Vault to raise the warning alert", new AttributeRequiredMaxMin { Max = 365, Min = 1 }, new MessageRequired { Required = "Key Vault Warning limit must be set" }, "Gallerel.Agent.Azure-keyvault-warninglimit"),
            new SchemaInputAttrMsgsWithTestId("KeyVault.ErrorLimit", FieldType.Number, "Expiry Error", "The number of days in advance of the expiry of the Key Vault to raise the error alert", new AttributeRequiredMaxMin { Max = 365, Min = 1 }, new MessageRequired { Required = "Key Vault Error limit must be set" }, "Gallerel.Agent.Azure-keyvault-errorlimit"),
        ]);

            // Returns the Key Vault tabs container in a one-element list, in the same shape that
            // SettingsFunctionsUI returns.
            return [schemaTabs];
        }
    }
}
