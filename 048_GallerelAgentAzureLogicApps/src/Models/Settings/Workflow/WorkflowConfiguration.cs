namespace Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow;

/// <summary>
/// Configuration settings for Workflows monitoring.
/// </summary>
public class WorkflowConfiguration : ExecutionAndDurationSettings
{
    /// <summary>
    /// Disable Monitoring of Workflows. Defaults to true (ON).
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Defaults to false
    /// </summary>
    public bool TriggerMonitoringIsEnabled { get; set; } = false;

    /// <summary>
    /// Empty by default, which means no workflow is excluded by name.
    /// </summary>
    public List<ExcludeFilter> ExcludeFilters { get; set; } = [];

    /// <summary>
    /// Configuration settings for specific Logic App Workflows.
    /// </summary>
    public List<SpecificWorkflowSetting> SpecificWorkflowSettings { get; set; } = [];  // Empty list by default
}
