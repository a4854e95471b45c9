/*
 * Adds an evaluation type and separate warning and error quotas to the thresholds and spans of
 * TimeLimit.
 */
using System.ComponentModel.DataAnnotations;

namespace Gallerel.MonitoringAgent.DataPower.Models.Settings
{
    public class QuotaTimeLimit : TimeLimit
    {
        public EvaluationType EvaluationType { get; set; }
        public int WarningQuota { get; set; }
        public int ErrorQuota { get; set; }
    }
}
