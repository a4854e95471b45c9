/*
 * Builds, as a static tree of AutoFields schema objects, the form for configuring data factory
 * monitoring: a General tab of on/off switches, a Thresholds tab holding its own Basic and
 * Advanced sub-tabs, and a Specific Pipelines tab that repeats one accordion of override fields
 * per named pipeline. Global fields are bound through literal "DataFactories."-prefixed paths,
 * while per-pipeline fields are bound through nameof on SpecificPipelineConfiguration, relative to
 * each repeated item. The pieces are built bottom-up into local containers and then nested, so the
 * single returned tabs container holds everything. Several fields depend on a checkbox through
 * attributes that name that checkbox's path.
 */
using Gallerel.Agent.Azure.Settings.DataFactory;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;

namespace Gallerel.Agent.Azure.Services;

public partial class RemoteConfigJsonService : IRemoteConfigJsonService
{
    /// <summary>
    /// Takes no input and builds the whole tree afresh on each call, returning a list with exactly
    /// one element. Because the global field paths are plain strings, renaming a property on the
    /// settings class will not fail to compile here; each "DataFactories.X" string has to be
    /// changed by hand, whereas the per-pipeline fields follow renames through nameof.
    /// </summary>
    static List<ISchema> SettingsDataFactoryConfigurationUI()
    {
        // Built first because the Specific Pipelines repeat near the end embeds it. Its container
        // type is Repeat rather than Tabs, and its test id must stay distinct from every other id
        // in the form.
        var specificPipelinesAccordion = new SchemaContainersWithTestId(Libraries.Agent.AutoFields.Types.ContainerType.accordion, "Gallerel.Agent.Azure-datafactory-specificpipelines-accordion");
        // The header template indexes two levels deep: $parent.$index picks the enclosing
        // subscription and $index picks this pipeline within it, so pipeline 2 under subscription
        // 0 reads Subscriptions[0].DataFactories.SpecificPipelines[2].Name. The threshold fields
        // carry AttributeHideOnCheckbox on UseGlobalThresholds, the tolerance checkbox included.
        // AllowedThresholdExceedCount and InterimStatusCode carry AttributeShowRequiredOnCheckbox
        // on EnableRunDurationTolerance with false instead, so they depend on the tolerance
        // checkbox. The lookback select uses (key*1), which in the JavaScript expression turns
        // each key of LookbackTimeSpanList into a number, while the interim status select keeps
        // key as it is.
        specificPipelinesAccordion.AddSchemaInContainer("accordion-specificpipeline",
                "<span><i class=\"far fa-fw fa-cogs\" title=\"Pipeline\"></i></span> Pipeline: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].DataFactories.SpecificPipelines[$index].Name}}",
            [
                    new SchemaInputAttrMsgsWithTestId(nameof(SpecificPipelineConfiguration.Name), Libraries.Agent.AutoFields.Types.FieldType.text, "Name", "The name of the Data Factory Pipeline", new AttributeRequired
                    {
                        Required = true
                    }, new Libraries.Agent.AutoFields.Messages.MessageRequired(), "Gallerel.Agent.Azure-datafactory-pipeline-name"),

                    new SchemaInputAttrMsgsWithTestId(nameof(SpecificPipelineConfiguration.DataFactoryName), Libraries.Agent.AutoFields.Types.FieldType.text, "Data Factory name", "The name of the Data Factory", new AttributeRequired
                    {
                        Required = true
                    }, new Libraries.Agent.AutoFields.Messages.MessageRequired(), "Gallerel.Agent.Azure-datafactory-pipeline-datafactoryname"),

                    new SchemaInputAttrMsgsWithTestId(nameof(SpecificPipelineConfiguration.ResourceGroupName), Libraries.Agent.AutoFields.Types.FieldType.text, "Resource Group Name", "The name of the Resource Group with the specified Data Factory", new AttributeRequired
                    {
                        Required = true
                    }, new Libraries.Agent.AutoFields.Messages.MessageRequired(), "Gallerel.Agent.Azure-datafactory-pipeline-resourcegroupname"),

                    new SchemaInputAttrMsgsWithTestId(nameof(SpecificPipelineConfiguration.Description), Libraries.Agent.AutoFields.Types.FieldType.textarea, "Description", "User-friendly description for this configuration", new AttributeRequired
                    {
                        Required = false
                    }, new Libraries.Agent.AutoFields.Messages.MessageRequired(), "Gallerel.Agent.Azure-datafactory-pipeline-description"),

                    new SchemaInputAttrMsgsWithTestId(nameof(SpecificPipelineConfiguration.ClearDateTimeUTC), Libraries.Agent.AutoFields.Types.FieldType.text, "Clear DateTime (UTC)", "The date time in UTC format to ignore pipeline runs that has previously failed (the look back time span will supersede this value if too long time has passed)", new AttributeRequired
                    {
                        Required = false
                    }, new Libraries.Agent.AutoFields.Messages.MessageRequired(), "Gallerel.Agent.Azure-datafactory-pipeline-cleardatetimeutc"),

                    new SchemaCheckboxOverrideWithTestId(nameof(SpecificPipelineConfiguration.UseGlobalThresholds), "Use global thresholds", "When checked, the monitoring thresholds uses the global settings", "Gallerel.Agent.Azure-datafactory-pipeline-useglobalthresholds"),

                    new SchemaSelectAttr(nameof(SpecificPipelineConfiguration.LookbackTimeSpan), "Lookback time period", "The time period to look back for Pipeline runs", "(key*1) as value for (key,value) in $AutoField.values.LookbackTimeSpanList", new AttributeHideOnCheckbox(nameof(SpecificPipelineConfiguration.UseGlobalThresholds))),

                    new SchemaInputAttrMsgsWithTestId(nameof(SpecificPipelineConfiguration.MinExecutionCountWarning), Libraries.Agent.AutoFields.Types.FieldType.number, "Min execution count - Warning", "Warning threshold for the minimum number of runs in period (set value -1 to disable this check)", new AttributeHideOnCheckbox(nameof(SpecificPipelineConfiguration.UseGlobalThresholds)),new Libraries.Agent.AutoFields.Messages.MessageRequired
                    {
                        Required = "Min execution count (Warning) is required",
                    }, "Gallerel.Agent.Azure-datafactory-pipeline-minexeccountwarning"),

                    new SchemaInputAttrMsgsWithTestId(nameof(SpecificPipelineConfiguration.MinExecutionCountError), Libraries.Agent.AutoFields.Types.FieldType.number, "Min execution count - Error", "Error threshold for the minimum number of runs in period (set value -1 to disable this check)", new AttributeHideOnCheckbox(nameof(SpecificPipelineConfiguration.UseGlobalThresholds)),new Libraries.Agent.AutoFields.Messages.MessageRequired
                    {
                        Required = "Min execution count (Error) is required",
                    }, "Gallerel.Agent.Azure-datafactory-pipeline-minexeccounterror"),

                    new SchemaInputAttrMsgsWithTestId(nameof(SpecificPipelineConfiguration.MaxExecutionCountWarning), Libraries.Agent.AutoFields.Types.FieldType.number, "Max execution count - Warning", "Warning threshold for the maximum number of runs in period (set value -1 to disable this check)", new AttributeHideOnCheckbox(nameof(SpecificPipelineConfiguration.UseGlobalThresholds)), new Libraries.Agent.AutoFields.Messages.MessageRequired
                    {
                        Required = "Max execution count (Warning) is required",
                    }, "Gallerel.Agent.Azure-datafactory-pipeline-maxexeccountwarning"),

                    new SchemaInputAttrMsgsWithTestId(nameof(SpecificPipelineConfiguration.MaxExecutionCountError), Libraries.Agent.AutoFields.Types.FieldType.number, "Max execution count - Error", "Error threshold for the maximum number of runs in period (set value -1 to disable this check)", new AttributeHideOnCheckbox(nameof(SpecificPipelineConfiguration.UseGlobalThresholds)), new Libraries.Agent.AutoFields.Messages.MessageRequired
                    {
                        Required = "Max execution count (Error) is required",
                    }, "Gallerel.Agent.Azure-datafactory-pipeline-maxexeccounterror"),

                    new SchemaInputAttrMsgsWithTestId(nameof(SpecificPipelineConfiguration.DurationWarning), Libraries.Agent.AutoFields.Types.FieldType.number, "Duration - Warning", "The longest allowed run duration for the pipeline run in milliseconds (set value -1 to disable this check)", new AttributeHideOnCheckbox(nameof(SpecificPipelineConfiguration.UseGlobalThresholds)), new Libraries.Agent.AutoFields.Messages.MessageRequired
                    {
                        Required = "Duration (Warning) is required",
                    }, "Gallerel.Agent.Azure-datafactory-pipeline-durationwarning"),

                    new SchemaInputAttrMsgsWithTestId(nameof(SpecificPipelineConfiguration.DurationError), Libraries.Agent.AutoFields.Types.FieldType.number, "Duration - Error", "The longest allowed run duration for the pipeline run in milliseconds (set value -1 to disable this check)", new AttributeHideOnCheckbox(nameof(SpecificPipelineConfiguration.UseGlobalThresholds)), new Libraries.Agent.AutoFields.Messages.MessageRequired
                    {
                        Required = "Duration (Error) is required",
                    }, "Gallerel.Agent.Azure-datafactory-pipeline-durationerror"),

                    new SchemaInputAttrMsgsWithTestId(nameof(SpecificPipelineConfiguration.EnableRunDurationTolerance), Libraries.Agent.AutoFields.Types.FieldType.Checkbox, "Enable Run Duration Tolerance", "This option allows runs to occasionally exceed the specified duration threshold without being classified as an error or warning. When enabled, the default evaluation will only be applied if the number of runs that exceed the threshold goes beyond the configured acceptable limit", new AttributeHideOnCheckbox(nameof(SpecificPipelineConfiguration.UseGlobalThresholds)), new Libraries.Agent.AutoFields.Messages.MessageRequired(), "Gallerel.Agent.Azure-datafactory-pipeline-enablerundurationtolerance"),
                    new SchemaInputAttrMsgsWithTestId(nameof(SpecificPipelineConfiguration.AllowedThresholdExceedCount), Libraries.Agent.AutoFields.Types.FieldType.number, "Allowed Threshold Exceed Count", "Specify the status code that will be temporarily assigned to runs that surpass the threshold duration", new AttributeShowRequiredOnCheckbox(nameof(SpecificPipelineConfiguration.EnableRunDurationTolerance), false), new Libraries.Agent.AutoFields.Messages.MessageRequired
                    {
                        Required = "Number of Allowed Threshold Exceed Count is required",
                    }, "Gallerel.Agent.Azure-datafactory-pipeline-allowedthresholdexceedcount"),

                    new SchemaSelect(nameof(SpecificPipelineConfiguration.InterimStatusCode), "Interim Status Code", "Specify the status code that will be temporarily assigned to runs that exceed the threshold duration", "key as value for (key,value) in $AutoField.values.InterimStatusCodeList")
                    {
                        attr = new AttributeShowRequiredOnCheckbox(nameof(SpecificPipelineConfiguration.EnableRunDurationTolerance), false)
                    },
            ]);

        // Outer container returned to the caller; its tabs are attached by the
        // AddSchemaInContainer calls that follow, in the order General, Thresholds, Specific
        // Pipelines.
        var tabs = new SchemaContainersWithTestId(Libraries.Agent.AutoFields.Types.ContainerType.Tabs, "Gallerel.Agent.Azure-datafactory-tabs");
        // The General tab binds to paths directly under DataFactories, with no subscription or
        // pipeline index. The PipelineRunsMonitoringIsEnabled checkbox here is the one the Basic
        // threshold fields name in their attributes, so its path string must match theirs exactly.
        // Description is declared with Required = false and an empty MessageRequired, the same
        // shape used for the per-pipeline description.
        tabs.AddSchemaInContainer("tabGeneral", "<i class=\"far fa-fw fa-gear\"></i> General",
            [
                    new SchemaCheckboxOverrideWithTestId("DataFactories.Enabled", "Enable monitoring of Data Factories", "When checked, Data Factories are monitored", "Gallerel.Agent.Azure-datafactory-enabled"),

                    new SchemaCheckboxOverrideWithTestId("DataFactories.PipelineRunsMonitoringIsEnabled", "Enable Pipeline Runs Monitoring (the threshold-based Monitoring is Enabled )", "When checked, Pipeline Runs is monitored (includes failed pipeline runs)", "Gallerel.Agent.Azure-datafactory-pipelinerunsmonitoringisenabled"),

                    new SchemaInputAttrMsgsWithTestId("DataFactories.Description", Libraries.Agent.AutoFields.Types.FieldType.textarea, "Description", "User-friendly description for this data factory configuration", new AttributeRequired
                    {
                        Required = false
                    }, new Libraries.Agent.AutoFields.Messages.MessageRequired(), "Gallerel.Agent.Azure-datafactory-description"),
            ]);

        // A second Tabs container nested inside the Thresholds tab rather than returned by itself.
        // It must carry its own test id, distinct from the outer tabs, since both are Tabs
        // containers within one form.
        var thresholdTabs = new SchemaContainersWithTestId(Libraries.Agent.AutoFields.Types.ContainerType.Tabs, "Gallerel.Agent.Azure-datafactory-thresholds-tabs");
        // Basic holds the global defaults that per-pipeline entries fall back to when their
        // UseGlobalThresholds box is checked. Each count and duration field is tied through
        // AttributeShowRequiredOnCheckbox to "DataFactories.PipelineRunsMonitoringIsEnabled" with
        // false, and each has its own required message. The lookback select carries no such
        // attribute, so it is bound without depending on that checkbox. Durations are entered in
        // milliseconds, so a warning at one minute is 60000.
        thresholdTabs.AddSchemaInContainer("tabBasic", "<i class=\"far fa-fw fa-square-sliders\"></i> Basic",
            [
                    new SchemaSelect("DataFactories.LookbackTimeSpan", "Lookback time period", "The time period to look back for Azure Data Factory Pipeline Runs", "(key*1) as value for (key,value) in $AutoField.values.LookbackTimeSpanList"),

                    new SchemaInputAttrMsgsWithTestId("DataFactories.MinExecutionCountWarning", Libraries.Agent.AutoFields.Types.FieldType.number, "Min execution count - Warning", "Warning threshold for the minimum number of runs in period (set value -1 to disable this check)", new AttributeShowRequiredOnCheckbox("DataFactories.PipelineRunsMonitoringIsEnabled", false), new Libraries.Agent.AutoFields.Messages.MessageRequired
                    {
                        Required = "Min execution count (Warning) is required",
                    }, "Gallerel.Agent.Azure-datafactory-minexeccountwarning"),

                    new SchemaInputAttrMsgsWithTestId("DataFactories.MinExecutionCountError", Libraries.Agent.AutoFields.Types.FieldType.number, "Min execution count - Error", "Error threshold for the minimum number of runs in period (set value -1 to disable this check)", new AttributeShowRequiredOnCheckbox("DataFactories.PipelineRunsMonitoringIsEnabled", false), new Libraries.Agent.AutoFields.Messages.MessageRequired
                    {
                        Required = "Min execution count (Error) is required",
                    }, "Gallerel.Agent.Azure-datafactory-minexeccounterror"),

                    new SchemaInputAttrMsgsWithTestId("DataFactories.MaxExecutionCountWarning", Libraries.Agent.AutoFields.Types.FieldType.number, "Max execution count - Warning", "Warning threshold for the maximum number of runs in period (set value -1 to disable this check)", new AttributeShowRequiredOnCheckbox("DataFactories.PipelineRunsMonitoringIsEnabled", false), new Libraries.Agent.AutoFields.Messages.MessageRequired
                    {
                        Required = "Max execution count (Warning) is required",
                    }, "Gallerel.Agent.Azure-datafactory-maxexeccountwarning"),

                    new SchemaInputAttrMsgsWithTestId("DataFactories.MaxExecutionCountError", Libraries.Agent.AutoFields.Types.FieldType.number, "Max execution count - Error", "Error threshold for the maximum number of runs in period (set value -1 to disable this check)", new AttributeShowRequiredOnCheckbox("DataFactories.PipelineRunsMonitoringIsEnabled", false), new Libraries.Agent.AutoFields.Messages.MessageRequired
                    {
                        Required = "Max execution count (Error) is required",
                    }, "Gallerel.Agent.Azure-datafactory-maxexeccounterror"),

                    new SchemaInputAttrMsgsWithTestId("DataFactories.DurationWarning", Libraries.Agent.AutoFields.Types.FieldType.number, "Duration - Warning", "The longest allowed run duration for the pipeline in milliseconds (set value -1 to disable this check)", new AttributeShowRequiredOnCheckbox("DataFactories.PipelineRunsMonitoringIsEnabled", false), new Libraries.Agent.AutoFields.Messages.MessageRequired
                    {
                        Required = "Duration (Warning) is required",
                    }, "Gallerel.Agent.Azure-datafactory-durationwarning"),

                    new SchemaInputAttrMsgsWithTestId("DataFactories.DurationError", Libraries.Agent.AutoFields.Types.FieldType.number, "Duration - Error", "The longest allowed run duration for the pipeline in milliseconds (set value -1 to disable this check)", new AttributeShowRequiredOnCheckbox("DataFactories.PipelineRunsMonitoringIsEnabled", false), new Libraries.Agent.AutoFields.Messages.MessageRequired
                    {
                        Required = "Duration (Error) is required",
                    }, "Gallerel.Agent.Azure-datafactory-durationerror"),
            ]);

        // Advanced mirrors the per-pipeline tolerance fields at the global level. Both
        // AllowedThresholdExceedCount and InterimStatusCode are tied to
        // "DataFactories.EnableRunDurationTolerance" with false, and that string must match the
        // checkbox path declared just above it. InterimStatusCode is a SchemaSelect, which takes
        // no attribute in its constructor, so its attribute is set through the attr initializer
        // instead.
        thresholdTabs.AddSchemaInContainer("tabAdvanced", "<i class=\"far fa-fw fa-gears\"></i> Advanced",
            [
                    new SchemaCheckboxOverrideWithTestId("DataFactories.EnableRunDurationTolerance", "Enable Run Duration Tolerance", "This option allows runs to occasionally exceed the specified duration threshold without being classified as an error or warning. When enabled, the default evaluation will only be applied if the number of runs that exceed the threshold goes beyond the configured acceptable limit", "Gallerel.Agent.Azure-datafactory-enablerundurationtolerance"),

                    new SchemaInputAttrMsgsWithTestId("DataFactories.AllowedThresholdExceedCount", Libraries.Agent.AutoFields.Types.FieldType.number, "Allowed Threshold Exceed Count", "Specify the status code that will be temporarily assigned to runs that surpass the threshold duration", new AttributeShowRequiredOnCheckbox("DataFactories.EnableRunDurationTolerance", false), new Libraries.Agent.AutoFields.Messages.MessageRequired
                    {
                        Required = "Number of Allowed Threshold Exceed Count is required",
                    }, "Gallerel.Agent.Azure-datafactory-allowedthresholdexceedcount"),

                    new SchemaSelect("DataFactories.InterimStatusCode", "Interim Status Code", "Specify the status code that will be temporarily assigned to runs that exceed the threshold duration", "key as value for (key,value) in $AutoField.values.InterimStatusCodeList")
                    {
                        attr = new AttributeShowRequiredOnCheckbox("DataFactories.EnableRunDurationTolerance", false)
                    },
            ]);

        // Nests the filled thresholdTabs container as the only child of the Thresholds tab, giving
        // two levels of tabs.
        tabs.AddSchemaInContainer("tabThresholds", "<i class=\"far fa-fw fa-square-sliders\"></i> Thresholds",
            [
                    thresholdTabs,
            ]);

        // The repeat binds to "DataFactories.SpecificPipelines" and wraps the accordion built at
        // the top, so each list entry renders with the fields declared there. A new
        // SpecificDataFactoryConfiguration instance is passed along with the repeat, and its test
        // id stays separate from the accordion's own id.
        tabs.AddSchemaInContainer("tabSpecificPipelines", "<i class=\"far fa-list-alt\"></i> Specific Pipelines",
            [
                    new SchemaRepeatWithTestId("DataFactories.SpecificPipelines", "Specific Pipeline", "Specific monitoring thresholds for named pipeline",
                        [
                            specificPipelinesAccordion,
                        ], new SpecificDataFactoryConfiguration(), "Gallerel.Agent.Azure-datafactory-repeat-specificpipelines"),
            ]);

        // Only the outer tabs container is returned; the threshold tabs and the pipeline accordion
        // reach the caller through it, nested inside.
        return [tabs];
    }

}
