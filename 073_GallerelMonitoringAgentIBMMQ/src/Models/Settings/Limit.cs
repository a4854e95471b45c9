/*
 * Base holder for two integer thresholds, extended by the time and quota limit types.
 */
namespace Gallerel.MonitoringAgent.IBMMQ.Models.Settings
{
    public class Limit
    {
        public int WarningLimit { get; set; }

        public int ErrorLimit { get; set; }
    }
}
