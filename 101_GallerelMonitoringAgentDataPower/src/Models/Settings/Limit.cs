/*
 * Base integer warning and error thresholds, extended by FreeLimit and TimeLimit.
 */
using System.ComponentModel.DataAnnotations;

namespace Gallerel.MonitoringAgent.DataPower.Models.Settings
{
    public class Limit
    {
        public int WarningLimit { get; set; }
        public int ErrorLimit { get; set; }
    }
}
