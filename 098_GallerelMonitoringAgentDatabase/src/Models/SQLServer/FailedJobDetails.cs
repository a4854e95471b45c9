/*
 * Holds the outcome of one failed job step as a flat record: the job and step, its run status, the
 * message id, its severity and text, when it ran, how long it ran, and the server.
 */
namespace Gallerel.MonitoringAgent.Database.Models.SQLServer
{
    using System;
    using Gallerel.MonitoringAgent.Database.Helpers;

    public class FailedJobDetails
    {
        public Guid JobId { get; set; }

        public string Name { get; set; }

        public string StepName { get; set; }

        public JobStatus RunStatus { get; set; }

        public int MessageId { get; set; }

        public int Severity { get; set; }

        public string Description { get; set; }

        public string Message { get; set; }
        public string ExecDate { get; set; }
        public int Duration { get; set; }
        public string Server { get; set; }

    }
}
