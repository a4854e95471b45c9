/*
 * One job step as text: name, type, actions on success and failure, retry attempts and retry
 * interval.
 */
namespace Gallerel.MonitoringAgent.Database.Models
{
    public class StepsInJob
    {
        public string StepName { get; set; }
        public string StepType { get; set; }
        public string OnSuccessAction { get; set; }
        public string OnFailurAction { get; set; }
        public string RetryAttempt { get; set; }
        public string RetryInterval { get; set; }
    }
}
