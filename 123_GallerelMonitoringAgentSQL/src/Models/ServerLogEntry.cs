/*
 * One server log line: its timestamp, process info and message text.
 */
using System;

namespace Gallerel.MonitoringAgent.SQL.Models
{
    public class ServerLogEntry
    {
        public DateTime LogDateTime { get; set; }
        public string ProcessInfo { get; set; }
        public string Text { get; set; }
    }
}
