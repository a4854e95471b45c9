/*
 * Builds the form schema for configuring Data Factory monitoring and returns it as a list of
 * ISchema. The whole form is one tab container whose tabs are added in the sequence General,
 * Thresholds and Specific Pipelines. The Thresholds tab holds a second tab set with Basic and
 * Advanced tabs. The Specific Pipelines tab repeats an accordion once per configured pipeline.
 * Inner containers are built before the outer ones that take them as children, so each object
 * exists by the time it is placed; a new object graph is created on every call.
 */
namespace Gallerel.Agent.Azure.Services;

using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;

public partial class RemoteConfigJsonService : Gallerel.Libraries.Agent.Abstractions.IRemoteConfigJsonService
{
    /// <summary>
    /// Every container and field here is a new object on each call, so callers never share mutable
    /// schema instances. Field keys starting with "DataFactories." address the Data Factory
    /// settings relative to the enclosing item. The keys inside the per-pipeline accordion have no
    /// prefix because they are relative to each repeated pipeline entry.
    /// </summary>
    private static List<ISchema> SettingsDataFactoryConfigurationUI()
    {
        // This accordion is built first because the repeat added to the Specific Pipelines tab
        // further down takes it as its item layout. It must therefore exist before that call.
        var TabspecificPipelinesAccordionGeneral = new SchemaContainersWithTestId(ContainerType.Accordion, "Gallerel.Agent.Azure-datafactory-specificpipelines-accordion");
        // The title template is interpolated per item: $parent.$index is the index of the outer
        // subscription and $index is the pipeline's index. For example, the third pipeline of the
        // second subscription reads Subscriptions[1].DataFactories.SpecificPipelines[2].Name. Only
        // Name, DataFactoryName and ResourceGroupName carry Required = true. The threshold fields
        // take AttributeHideOnCheckbox tied to UseGlobalThresholds, so their display follows that
        // per-pipeline checkbox. The two tolerance fields use AttributeShowRequiredOnCheckbox tied
        // to EnableRunDurationTolerance. Unlike the tab-level version, that checkbox is declared
        // as a plain Checkbox input rather than a checkbox override.
        TabspecificPipelinesAccordionGeneral.AddSchemaInContainer(
            "accordion-specificpipeline",
            "<span><i class=\"far fa-fw fa-cogs\" title=\"Pipeline\"></i></span> Pipeline: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].DataFactories.SpecificPipelines[$index].Name}}",
            [
                new SchemaInputAttrMsgsWithTestId("Name", FieldType.Text, "Name", "The name of the Data Factory Pipeline", new AttributeRequired { Required = true }, new MessageRequired(), "Gallerel.Agent.Azure-datafactory-pipeline-name"),
                new SchemaInputAttrMsgsWithTestId("DataFactoryName", FieldType.Text, "Data Factory name", "The name of the Data Factory", new AttributeRequired { Required = true }, new MessageRequired(), "Gallerel.Agent.Azure-datafactory-pipeline-datafactoryname"),
                new SchemaInputAttrMsgsWithTestId("ResourceGroupName", FieldType.Text, "Resource Group Name", "The name of the Resource Group with the specified Data Factory", new AttributeRequired { Required = true }, new MessageRequired(), "Gallerel.Agent.Azure-datafactory-pipeline-resourcegroupname"),
                new SchemaInputAttrMsgsWithTestId("Description", FieldType.textarea, "Description", "User-friendly description for this configuration", new AttributeRequired { Required = false }, new MessageRequired(), "Gallerel.Agent.Azure-datafactory-pipeline-description"),
                new SchemaInputAttrMsgsWithTestId("ClearDateTimeUTC", FieldType.Text, "Clear DateTime (UTC)", "The date time in UTC format to ignore pipeline runs that has previously failed (the look back time span will supersede this value if too long time has passed)", new AttributeRequired { Required = false }, new MessageRequired(), "Gallerel.Agent.Azure-datafactory-pipeline-cleardatetimeutc"),
                new SchemaCheckboxOverrideWithTestId("UseGlobalThresholds", "Use global thresholds", "When checked, the monitoring thresholds uses the global settings", "Gallerel.Agent.Azure-datafactory-pipeline-useglobalthresholds"),
                new SchemaSelectAttr("LookbackTimeSpan", "Lookback time period", "The time period to look back for Pipeline runs", "(key*1) as value for (key,value) in $AutoField.values.LookbackTimeSpanList", new AttributeHideOnCheckbox("UseGlobalThresholds")),
                new SchemaInputAttrMsgsWithTestId("MinExecutionCountWarning", FieldType.Number, "Min execution count - Warning", "Warning threshold for the minimum number of runs in period (set value -1 to disable this check)", new AttributeHideOnCheckbox("UseGlobalThresholds"), new MessageRequired { Required = "Min execution count (Warning) is required" }, "Gallerel.Agent.Azure-datafactory-pipeline-minexeccountwarning"),
                new SchemaInputAttrMsgsWithTestId("MinExecutionCountError", FieldType.Number, "Min execution count - Error", "Error threshold for the minimum number of runs in period (set value -1 to disable this check)", new AttributeHideOnCheckbox("UseGlobalThresholds"), new MessageRequired { Required = "Min execution count (Error) is required" }, "Gallerel.Agent.Azure-datafactory-pipeline-minexeccounterror"),
                new SchemaInputAttrMsgsWithTestId("MaxExecutionCountWarning", FieldType.Number, "Max execution count - Warning", "Warning threshold for the maximum number of runs in period (set value -1 to disable this check)", new AttributeHideOnCheckbox("UseGlobalThresholds"), new MessageRequired { Required = "Max execution count (Warning) is required" }, "Gallerel.Agent.Azure-datafactory-pipeline-maxexeccountwarning"),
                new SchemaInputAttrMsgsWithTestId("MaxExecutionCountError", FieldType.Number, "Max execution count - Error", "Error threshold for the maximum number of runs in period (set value -1 to disable this check)", new AttributeHideOnCheckbox("UseGlobalThresholds"), new MessageRequired { Required = "Max execution count (Error) is required" }, "Gallerel.Agent.Azure-datafactory-pipeline-maxexeccounterror"),
                new SchemaInputAttrMsgsWithTestId("DurationWarning", FieldType.Number, "Duration - Warning", "The longest allowed run duration for the pipeline run in milliseconds (set value -1 to disable this check)", new AttributeHideOnCheckbox("UseGlobalThresholds"), new MessageRequired { Required = "Duration (Warning) is required" }, "Gallerel.Agent.Azure-datafactory-pipeline-durationwarning"),
                new SchemaInputAttrMsgsWithTestId("DurationError", FieldType.Number, "Duration - Error", "The longest allowed run duration for the pipeline run in milliseconds (set value -1 to disable this check)", new AttributeHideOnCheckbox("UseGlobalThresholds"), new MessageRequired { Required = "Duration (Error) is required" }, "Gallerel.Agent.Azure-datafactory-pipeline-durationerror"),
                new SchemaInputAttrMsgsWithTestId("EnableRunDurationTolerance", FieldType.Checkbox, "Enable Run Duration Tolerance", "This option allows runs to occasionally exceed the specified duration threshold without being classified as an error or warning. When enabled, the default evaluation will only be applied if the number of runs that exceed the threshold goes beyond the configured acceptable limit", new AttributeHideOnCheckbox("UseGlobalThresholds"), new MessageRequired(), "Gallerel.Agent.Azure-datafactory-pipeline-enablerundurationtolerance"),
                new SchemaInputAttrMsgsWithTestId("AllowedThresholdExceedCount", FieldType.Number, "Allowed Threshold Exceed Count", "Specify the status code that will be temporarily assigned to runs that surpass the threshold duration", new AttributeShowRequiredOnCheckbox("EnableRunDurationTolerance", false), new MessageRequired { Required = "Number of Allowed Threshold Exceed Count is required" }, "Gallerel.Agent.Azure-datafactory-pipeline-allowedthresholdexceedcount"),
                new SchemaSelect("InterimStatusCode", "Interim Status Code", "Specify the status code that will be temporarily assigned to runs that exceed the threshold duration", "key as value for (key,value) in $AutoField.values.InterimStatusCodeList") { attr = new AttributeShowRequiredOnCheckbox("EnableRunDurationTolerance", false) }
            ]);

        // This is the outermost container, and the method returns only it. Every other container
        // reaches the form only by being nested inside it, directly or indirectly.
        var TabsGeneral = new SchemaContainersWithTestId(ContainerType.Tabs, "Gallerel.Agent.Azure-datafactory-tabs");
        // The General tab holds the two switches, DataFactories.Enabled and
        // DataFactories.PipelineRunsMonitoringIsEnabled. The threshold fields in the Basic tab
        // refer to the second switch by its exact key, so renaming it means updating every
        // AttributeShowRequiredOnCheckbox that names it.
        TabsGeneral.AddSchemaInContainer(
            "tabGeneral",
            "<i class=\"far fa-fw fa-gear\"></i> General",
            [
                new SchemaCheckboxOverrideWithTestId("DataFactories.Enabled", "Enable monitoring of Data Factories", "When checked, Data Factories are monitored", "Gallerel.Agent.Azure-datafactory-enabled"),
                new SchemaCheckboxOverrideWithTestId("DataFactories.PipelineRunsMonitoringIsEnabled", "Enable Pipeline Runs Monitoring (the threshold-based Monitoring is Enabled )", "When checked, Pipeline Runs is monitored (includes failed pipeline runs)", "Gallerel.Agent.Azure-datafactory-pipelinerunsmonitoringisenabled"),
                new SchemaInputAttrMsgsWithTestId("DataFactories.Description", FieldType.textarea, "Description", "User-friendly description for this data factory configuration", new AttributeRequired { Required = false }, new MessageRequired(), "Gallerel.Agent.Azure-datafactory-description")
            ]);

        // This second tab set is nested inside the Thresholds tab of TabsGeneral rather than
        // returned on its own.
        var TabsThresholds = new SchemaContainersWithTestId(ContainerType.Tabs, "Gallerel.Agent.Azure-datafactory-thresholds-tabs");
        // In the lookback select, the expression (key*1) multiplies each key by one, which coerces
        // it to a number. A key of "60" is therefore stored as 60, not as the string "60". Each
        // numeric threshold field is linked to DataFactories.PipelineRunsMonitoringIsEnabled
        // through AttributeShowRequiredOnCheckbox with false as its second argument. Each has its
        // own required-message text.
        TabsThresholds.AddSchemaInContainer(
            "tabBasic",
            "<i class=\"far fa-fw fa-square-sliders\"></i> Basic",
            [
                new SchemaSelect("DataFactories.LookbackTimeSpan", "Lookback time period", "The time period to look back for Azure Data Factory Pipeline Runs", "(key*1) as value for (key,value) in $AutoField.values.LookbackTimeSpanList"),
                new SchemaInputAttrMsgsWithTestId("DataFactories.MinExecutionCountWarning", FieldType.Number, "Min execution count - Warning", "Warning threshold for the minimum number of runs in period (set value -1 to disable this check)", new AttributeShowRequiredOnCheckbox("DataFactories.PipelineRunsMonitoringIsEnabled", false), new MessageRequired { Required = "Min execution count (Warning) is required" }, "Gallerel.Agent.Azure-datafactory-minexeccountwarning"),
                new SchemaInputAttrMsgsWithTestId("DataFactories.MinExecutionCountError", FieldType.Number, "Min execution count - Error", "Error threshold for the minimum number of runs in period (set value -1 to disable this check)", new AttributeShowRequiredOnCheckbox("DataFactories.PipelineRunsMonitoringIsEnabled", false), new MessageRequired { Required = "Min execution count (Error) is required" }, "Gallerel.Agent.Azure-datafactory-minexeccounterror"),
                new SchemaInputAttrMsgsWithTestId("DataFactories.MaxExecutionCountWarning", FieldType.Number, "Max execution count - Warning", "Warning threshold for the maximum number of runs in period (set value -1 to disable this check)", new AttributeShowRequiredOnCheckbox("DataFactories.PipelineRunsMonitoringIsEnabled", false), new MessageRequired { Required = "Max execution count (Warning) is required" }, "Gallerel.Agent.Azure-datafactory-maxexeccountwarning"),
                new SchemaInputAttrMsgsWithTestId("DataFactories.MaxExecutionCountError", FieldType.Number, "Max execution count - Error", "Error threshold for the maximum number of runs in period (set value -1 to disable this check)", new AttributeShowRequiredOnCheckbox("DataFactories.PipelineRunsMonitoringIsEnabled", false), new MessageRequired { Required = "Max execution count (Error) is required" }, "Gallerel.Agent.Azure-datafactory-maxexeccounterror"),
                new SchemaInputAttrMsgsWithTestId("DataFactories.DurationWarning", FieldType.Number, "Duration - Warning", "The longest allowed run duration for the pipeline in milliseconds (set value -1 to disable this check)", new AttributeShowRequiredOnCheckbox("DataFactories.PipelineRunsMonitoringIsEnabled", false), new MessageRequired { Required = "Duration (Warning) is required" }, "Gallerel.Agent.Azure-datafactory-durationwarning"),
                new SchemaInputAttrMsgsWithTestId("DataFactories.DurationError", FieldType.Number, "Duration - Error", "The longest allowed run duration for the pipeline in milliseconds (set value -1 to disable this check)", new AttributeShowRequiredOnCheckbox("DataFactories.PipelineRunsMonitoringIsEnabled", false), new MessageRequired { Required = "Duration (Error) is required" }, "Gallerel.Agent.Azure-datafactory-durationerror")]);

        // The tolerance checkbox comes first because the two fields after it reference its key,
        // DataFactories.EnableRunDurationTolerance. InterimStatusCode is a plain SchemaSelect
        // whose attr is assigned by initializer. Its options expression uses key without *1, so
        // unlike the lookback select it does not coerce the value to a number.
        TabsThresholds.AddSchemaInContainer(
            "tabAdvanced",
            "<i class=\"far fa-fw fa-gears\"></i> Advanced",
            [
                new SchemaCheckboxOverrideWithTestId("DataFactories.EnableRunDurationTolerance", "Enable Run Duration Tolerance", "This option allows runs to occasionally exceed the specified duration threshold without being classified as an error or warning. When enabled, the default evaluation will only be applied if the number of runs that exceed the threshold goes beyond the configured acceptable limit", "Gallerel.Agent.Azure-datafactory-enablerundurationtolerance"),
                new SchemaInputAttrMsgsWithTestId("DataFactories.AllowedThresholdExceedCount", FieldType.Number, "Allowed Threshold Exceed Count", "Specify the status code that will be temporarily assigned to runs that surpass the threshold duration", new AttributeShowRequiredOnCheckbox("DataFactories.EnableRunDurationTolerance", false), new MessageRequired { Required = "Number of Allowed Threshold Exceed Count is required" }, "Gallerel.Agent.Azure-datafactory-allowedthresholdexceedcount"),
                new SchemaSelect("DataFactories.InterimStatusCode", "Interim Status Code", "Specify the status code that will be temporarily assigned to runs that exceed the threshold duration", "key as value for (key,value) in $AutoField.values.InterimStatusCodeList") { attr = new AttributeShowRequiredOnCheckbox("DataFactories.EnableRunDurationTolerance", false) }
            ]);

        // TabsThresholds is added as the only child of the Thresholds tab. Because TabsGeneral
        // holds that object itself, any tab added to TabsThresholds is part of the form regardless
        // of call order.
        TabsGeneral.AddSchemaInContainer(
            "tabThresholds",
            "<i class=\"far fa-fw fa-square-sliders\"></i> Thresholds",
            [
                TabsThresholds
            ]);

        // The repeat binds to DataFactories.SpecificPipelines and uses the accordion built above
        // as the layout of each entry. It is also given a new SpecificDataFactoryConfiguration
        // instance, created afresh on each call of this method. The per-entry keys in the
        // accordion must match the properties that list items hold.
        TabsGeneral.AddSchemaInContainer(
            "tabSpecificPipelines",
            "<i class=\"far fa-list-alt\"></i> Specific Pipelines",
            [new SchemaRepeatWithTestId("DataFactories.SpecificPipelines","Specific Pipeline", "Specific monitoring thresholds for named pipeline", [TabspecificPipelinesAccordionGeneral], new Gallerel.Agent.Azure.Settings.DataFactory.SpecificDataFactoryConfiguration(), "Gallerel.Agent.Azure-datafactory-repeat-specificpipelines")]);

        // The result is a single-element list; callers get the entire form through this one
        // top-level tab container.
        return [TabsGeneral];
    }
}
