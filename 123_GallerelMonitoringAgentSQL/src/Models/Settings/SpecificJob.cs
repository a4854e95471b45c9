namespace Gallerel.MonitoringAgent.SQL.Models.Settings
{
    using System;

    /// <summary>
    /// Generic SQL Server Job with same SLA settings that can overridden per SQL Job
    /// </summary>
    public class SpecificJob : TimeDuration
    {
        /// <summary>
        /// Gets or sets the application identifier for errors generated in this context
        /// </summary>
        public int ApplicationId { get; set; }

        /// <summary>
        /// Gets or sets the job name 
        /// </summary>
        public string JobName { get; set; }
    }
}
