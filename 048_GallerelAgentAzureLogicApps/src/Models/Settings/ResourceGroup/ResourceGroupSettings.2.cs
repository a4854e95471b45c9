using Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow;

namespace Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup
{
    /// <summary>
    /// Configuration settings for an Azure Resource Group.
    /// </summary>
    public class ResourceGroupSettings : LogSettingsBase
    {
        /// <summary>
        /// Resource groups are off by default and must be enabled explicitly.
        /// </summary>
        public bool Enabled { get; set; } = false;
        public bool EnableLogging { get; set; } = false;
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Defaults to false.
        /// </summary>
        public bool UseResourceGroupSettings { get; set; } = false;

        /// <summary>
        /// Empty by default.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Configuration settings for Failed Runs
        /// </summary>
        public LogSettingsBase FailedRun { get; set; } = new();
    }
}
