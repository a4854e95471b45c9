namespace Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow;

/// <summary>
/// Configuration settings for specific Workflows.
/// </summary>
public class SpecificWorkflowSetting : ExecutionAndDurationSettings
{
    /// <summary>
    /// Short name of the Workflow used for ServiceInstance creation. Mandatory.
    /// </summary>
    public string ShortName { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to true. If set to false, the thresholds defined in this object will be used.
    /// </summary>
    public bool UseGlobalThresholds { get; set; } = true;

    /// <summary>
    /// Current UTC Date Time when this setting was cleared.
    /// </summary>
    public DateTime? ClearDateTimeUTC { get; set; }

    /// <summary>
    /// Empty by default. Used together with ResourceGroupName to place the workflow.
    /// </summary>
    public string WebSite { get; set; } = string.Empty;
    /// <summary>
    /// Empty by default.
    /// </summary>
    public string ResourceGroupName { get; set; } = string.Empty;
    
}
