/*
 * Settings for a count-based check: an enable switch, the warning and error counts, and a message
 * for each of success, warning and error.
 */
using Gallerel.MonitoringAgent.FileFolder.Models.Interfaces;


namespace Gallerel.MonitoringAgent.FileFolder.Models.Settings
{
    /// <summary>
    /// Count Threshold settings.
    /// </summary>
    public class CountThreshold
    {
        public bool CountEvaluationEnabled { get; set; }

        public int ErrorCount { get; set; }

        public int WarningCount { get; set; }

        public string WarningMessage { get; set; }

        public string ErrorMessage { get; set; }

        public string SuccessMessage { get; set; }
    }
}
