/*
 * Concrete response-time sample. The parameterless constructor leaves LogDateTime at
 * DateTime.MinValue, while the other stamps UtcNow. A NaN in Milliseconds marks a slot with no
 * reading, and ValueMetrics leaves such slots out of its averages.
 */
using System;

namespace Gallerel.MonitoringAgent.WebServices.Models.Data
{
    public class ResponseTimeStatistic : Interfaces.ResponseTimeStatistic
    {
        public ResponseTimeStatistic()
        {
        }
        public ResponseTimeStatistic(double milliseconds)
        {
            LogDateTime = DateTime.UtcNow;
            Milliseconds = milliseconds;
        }

        public double Milliseconds { get; set; }
    }
}
