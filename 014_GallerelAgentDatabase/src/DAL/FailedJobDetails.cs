/*
 * Holds one failed job-step run as returned by a query, with its job, step, message, run time and
 * status; string fields start empty rather than null.
 */
using System;

namespace Gallerel.Agent.Database.DAL
{
    public class FailedJobDetails
    {
        public String JobName { get; set; } = string.Empty;

        public Guid JobId { get; set; }

        public String StepName { get; set; } = string.Empty;

        public Int32 StepId { get; set; }

        public String Message { get; set; } = string.Empty;

        public DateTime RunDateTime { get; set; }

        public Int32 RunStatus { get; set; }
    }
}
