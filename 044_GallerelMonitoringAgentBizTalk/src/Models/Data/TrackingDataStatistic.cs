/*
 * One tracking-data backlog reading at LogDateTime; ValueMetrics averages these per slot and uses
 * NaN for empty slots.
 */
using System;

using Gallerel.MonitoringAgent.BizTalk.Models.Data.Interfaces;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Data
{
    public class TrackingDataStatistic : IStatistic
    {
        public DateTime LogDateTime { get; set; }

        public TrackingDataStatistic()
        {
        }

        public double TrackingDataCount { get; set; }
    }
}
