using Gallerel.Libraries.Contracts.DataContracts;

namespace Gallerel.MonitoringAgent.FileFolder.Models.Settings
{
    /// <summary>
    /// Adds age limits, stored as TimeSpan text, to the inherited count limits. Parsing happens
    /// where the values are used.
    /// </summary>
    public class TimeCountThreshold : CountThreshold
    {
        /// <summary>
        /// Stores time span in string format
        /// </summary>
        public string ErrorTimeSpan { get; set; }

        /// <summary>
        /// Stores time span in string format
        /// </summary>
        public string WarningTimeSpan { get; set; }
    }
}
