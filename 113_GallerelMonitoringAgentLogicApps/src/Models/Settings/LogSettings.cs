/*
 * Log switch, off by default, alongside the LogAPI text and LogAgentId number.
 */
namespace Gallerel.MonitoringAgent.LogicApps.Models.Settings
{
    public class LogSettings
    {
        public bool Enabled { get; set; } = false;
        public string LogAPI { get; set; }
        public int LogAgentId { get; set; }
    }
}
