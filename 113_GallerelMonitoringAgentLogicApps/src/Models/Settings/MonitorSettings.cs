/*
 * A single Enabled switch that defaults to false.
 */
namespace Gallerel.MonitoringAgent.LogicApps.Models.Settings
{
    public class MonitorSettings
    {
        public bool Enabled { get; set; } = false;
    }
}
