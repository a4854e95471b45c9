using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;

namespace Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow
{
    /// <summary>
    /// Filter to exclude Logic App workflows by name.
    /// </summary>
    public class ExcludeFilter
    {
        /// <summary>
        /// Holds a single filter string per entry. It is empty by default.
        /// </summary>
        public string Filter { get; set; } = string.Empty;
    }
}
