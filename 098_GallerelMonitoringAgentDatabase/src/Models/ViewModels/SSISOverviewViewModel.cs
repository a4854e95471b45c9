/*
 * Summarizes one execution with its package, timing and message, error and warning counts, reusing
 * the status mapping from SSISHistory.
 */
using System;

namespace Gallerel.MonitoringAgent.Database.Models.ViewModels
{
    public class SSISOverviewViewModel
    {
        public long ExecutionId { get; set; }
        public int Status { get; set; }

        public string PackageName { get; set; }

        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
        public double Duration { get; set; }

        public int MessageCount { get; set; }
        public int ErrorCount { get; set; }
        public int WarningCount { get; set; }

        public string StatusIcon
        {
            get
            {
                // Delegates to SSISHistory.GetStatus, so unlisted codes show the same hourglass
                // fallback as the history view.
                return SSISHistory.GetStatus(Status);
            }
        }

        public string StatusName
        {
            get
            {
                return SSISHistory.GetStatusName(Status);
            }
        }
    }
}
