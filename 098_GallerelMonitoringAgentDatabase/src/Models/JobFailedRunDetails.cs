/*
 * Describes one failed job step run as text: job, step, run status, description, message and
 * execution date.
 */
namespace Gallerel.MonitoringAgent.Database.Models
{
    public class JobFailedRunDetails
    {
        public string JobName { get; set; }
        public string StepName { get; set; }
        public string RunStatus { get; set; }
        public string Description { get; set; }
        public string Message { get; set; }
        public string ExecutionDate { get; set; }
    }
}
