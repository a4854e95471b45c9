/*
 * Gives a settings type two TimeSpan thresholds, error and warning. Nothing here enforces an order
 * between them or rejects negative spans.
 */
using System;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings.Interfaces
{
    public interface ITime
    {
        /// <summary>
        /// Gets or sets the error time span.
        /// </summary>
        /// <value>
        /// The error time span.
        /// </value>
        TimeSpan ErrorTimeSpan { get; set; }

        /// <summary>
        /// Gets or sets the warning time span.
        /// </summary>
        /// <value>
        /// The warning time span.
        /// </value>
        TimeSpan WarningTimeSpan { get; set; }
    }
}
