
/*
 * Monitoring options for a subscription, holding just an on/off switch.
 */
namespace Gallerel.Agent.LogicApps.Models.Settings
{
    public class MonitorSettings
    {
        public bool Enabled { get; set; }
    }
}
