using System;

using Gallerel.MonitoringAgent.BizTalk.Models.Data.Interfaces;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Data
{
    /// <summary>
    /// Tracking-data statistic sampled at LogDateTime.
    /// </summary>
    public class TrackingDataStatistic : IStatistic
    {
        /// <summary>
        /// Gets or sets Created Date Time
        /// </summary>
        /// <value>
        /// Date Time.
        /// </value>
        public DateTime LogDateTime { get; set; }

        /// <summary>
        /// Row count of tracking data at the time of the sample, stored as a double.
        /// </summary>
        public double TrackingDataCount { get; set; }
    }
}
