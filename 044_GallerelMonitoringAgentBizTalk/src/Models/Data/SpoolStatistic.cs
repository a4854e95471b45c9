/*
 * One spool-size reading at LogDateTime; ValueMetrics averages these per slot and uses NaN for
 * empty slots.
 */
using System;

using Gallerel.MonitoringAgent.BizTalk.Models.Data.Interfaces;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Data
{
    public class SpoolStatistic : IStatistic
    {
        public DateTime LogDateTime { get; set; }

        public SpoolStatistic()
        {
        }

        public double SpoolCount { get; set; }
    }
}
