/*
 * Holds one server log line and formats its timestamp for display.
 */
using Gallerel.MonitoringAgent.Database.Helpers;
using System;

namespace Gallerel.MonitoringAgent.Database.Models
{
    public class ServerLogEntry
    {
        public string LogDate
        {
            get
            {
                // An unset LogDateTime, which defaults to DateTime.MinValue, shows as an empty
                // string; otherwise the text ends in a literal Z.
                if (LogDateTime == DateTime.MinValue)
                    return "";

                return LogDateTime.ToString("yyyy-MM-dd HH:mm:ss.fffZ");
            }
        }

        public string LogDateUTC
        {
            get
            {
                if (LogDateTime == DateTime.MinValue)
                    return "";

                // Uses the culture's default date format after a UTC prefix.
                return string.Format("UTC: {0}", LogDateTime);
            }
        }

        public DateTime LogDateTime { get; set; }
        public string ProcessInfo { get; set; }
        public string Text { get; set; }
    }
}
