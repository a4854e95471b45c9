using Gallerel.MonitoringAgent.BizTalk.Models.Data.Interfaces;
using System;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Data
{
    /// <summary>
    /// Represents Spool Statistics
    /// </summary>
    public class SpoolStatistic: IStatistic
    {
        /// <summary>
        /// Gets or sets Created Date Time
        /// </summary>
        /// <value>
        /// Date Time.
        /// </value>
        public DateTime LogDateTime { get; set; }

        /// <summary>
        /// Number of messages in the spool when LogDateTime was taken; held as a double like the
        /// other statistic values.
        /// </summary>
        public double SpoolCount { get; set; }
    }
}
