using Gallerel.MonitoringAgent.FileFolder.Models.Settings;

namespace Gallerel.MonitoringAgent.FileFolder.Models.Settings.Data
{
    /// <summary>
    /// Used when updating the monitoring service settings
    /// </summary>
    public class SaveConfiguration : TimeCountThreshold
    {
        /// <summary>
        /// Stores location description
        /// </summary>
        public string Description { get; set; }
    }
}
