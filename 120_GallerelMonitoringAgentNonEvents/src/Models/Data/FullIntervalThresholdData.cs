/*
 * Holds warning and error minimum/maximum thresholds with their log texts, a time span, a
 * description and a clear time, all as plain settable properties.
 */
namespace Gallerel.MonitoringAgent.NonEvents.Models.Data
{
    public class FullIntervalThresholdData
    {
        public string ClearDateTimeUTC { get; set; }
        public string Description { get; set; }
        public string ErrorLogText { get; set; }
        public int ErrorMax { get; set; }
        public int ErrorMin { get; set; }
        public string TimeSpan { get; set; }
        public string WarningLogText { get; set; }
        public int WarningMax { get; set; }
        public int WarningMin { get; set; }
    }
}
