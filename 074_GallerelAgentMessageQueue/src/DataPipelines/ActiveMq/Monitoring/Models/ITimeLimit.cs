using System;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Models
{
    /// <summary>
    /// Interface for time-based limits used in monitoring services.
    /// </summary>
    public interface ITimeLimit
    {
        /// <summary>
        /// Warning threshold time span.
        /// </summary>
        TimeSpan WarningTimeSpan { get; }

        /// <summary>
        /// Error threshold time span.
        /// </summary>
        TimeSpan ErrorTimeSpan { get; }

        /// <summary>
        /// Warning threshold limit value.
        /// </summary>
        int WarningLimit { get; }

        /// <summary>
        /// Error threshold limit value.
        /// </summary>
        int ErrorLimit { get; }
    }
}
