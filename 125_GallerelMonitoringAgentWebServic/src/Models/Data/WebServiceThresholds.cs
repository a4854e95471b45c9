/*
 * Settings bundle for one monitored web service. It adds a description, polling, timeout and retry
 * settings, time-based warning and error checks with their own sample counts, and two HTTPS flags
 * to the inherited limits.
 */
namespace Gallerel.MonitoringAgent.WebServices.Models.Data
{
    public class WebServiceThresholds : CountThreshold
    {
        public string Description { get; set; }
        public int PollingInterval { get; set; }
        public int RequestTimeout { get; set; }

        public bool AllowRetries { get; set; }
        public int NumberOfRetries { get; set; }

        public bool WarningTimeEnabled { get; set; }
        public int WarningSamplesCount { get; set; }
        public int WarningTime { get; set; }

        public bool ErrorTimeEnabled { get; set; }
        public int ErrorSamplesCount { get; set; }
        public int ErrorTime { get; set; }

        public bool HttpsForce { get; set; }
        public bool HttpsAllowInvalid { get; set; }

    }
}
