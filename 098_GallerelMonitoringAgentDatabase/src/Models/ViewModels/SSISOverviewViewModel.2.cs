/*
 * Holds one SSIS executable run for display, and StatusIcon turns its numeric ExecutionResult into
 * icon CSS classes.
 */
using System;

namespace Gallerel.MonitoringAgent.Database.Models.ViewModels
{
    public class SSISOverviewViewModel
    {
        public long ExecutionId { get; set; }

        public long ExecutableId { get; set; }

        public string PackageName { get; set; }

        public string ExecutionPath { get; set; }

        public string ExecutableName { get; set; }

        public double ExecutionDuration { get; set; }

        public int ExecutionResult { get; set; }

        public DateTimeOffset StartTime { get; set; }

        public string StatusIcon
        {
            get
            {
                // Result 0 gives the check classes and 1 the times-circle classes; any other
                // value, such as 2, gives an empty string and so no icon.
                switch (this.ExecutionResult)
                {
                    case 0:
                        return ("far fa-fw fa-check text-success");
                    case 1:
                        return ("far fa-fw fa-times-circle text-danger");
                    default:
                        return ("");
                }
            }
        }
    }
}
