/*
 * Plain holder for a file's threshold settings: a description, warning and error time spans, and a
 * clear date-time, all kept as unparsed strings.
 */
namespace Gallerel.MonitoringAgent.LogFileParser.Models.Data
{
    public class FileThresholds
    {
        public string Description { get; set; }
        public string WarningTimeSpan { get; set; }
        public string ErrorTimeSpan { get; set; }
        public string ClearDateTime { get; set; }
    }
}
