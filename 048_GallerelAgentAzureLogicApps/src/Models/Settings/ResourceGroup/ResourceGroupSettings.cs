/*
 * Describes one resource group's monitoring switches on top of the fields it inherits from
 * LogSettingsBase, adding a separate LogSettingsBase instance for failed runs and a list of
 * exclude filters.
 */
namespace Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup;

public class ResourceGroupSettings : LogSettingsBase
{
    public bool Enabled { get; set; } = false;
    /// <summary>
    /// Determines enable logging.
    /// </summary>
    public bool EnableLogging { get; set; } = false;
    /// <summary>
    /// Description
    /// </summary>
    public string Description { get; set; } = string.Empty;
    /// <summary>
    /// Determines whether the UseResourceGroupSettings  is enabled.
    /// </summary>
    public bool UseResourceGroupSettings { get; set; } = false;
    /// <summary>
    /// Gets or sets the Azure Resource Group Name.
    /// </summary>
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Gets or sets the FailedRun.
    /// </summary>
    public LogSettingsBase FailedRun { get; set; } = new();
    /// <summary>
    /// Starts as an empty list rather than null, so a new instance can be enumerated at once.
    /// </summary>
    public List<LoggingExcludeFilter> LoggingExcludeFilters { get; set; } = [];
}
