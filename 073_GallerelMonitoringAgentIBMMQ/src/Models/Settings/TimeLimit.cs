/*
 * Layers time-span thresholds over the integer limits, then adds quota percentages and an
 * evaluation mode, which validation keeps within 0 to 100.
 */
using System;

namespace Gallerel.MonitoringAgent.IBMMQ.Models.Settings
{
    public class TimeLimit : Limit
    {
        public TimeSpan WarningTimeSpan { get; set; }

        public TimeSpan ErrorTimeSpan { get; set; }
    }

    public class QuotaTimeLimit : TimeLimit
    {
        public EvaluationType EvaluationType { get; set; }

        public int WarningQuota { get; set; }

        public int ErrorQuota { get; set; }
    }
}
