/*
 * Adds an evaluation type and warning and error quotas to the count and time limits.
 */
namespace Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Models;

public class ActiveMqQuotaTimeLimit : ActiveMqTimeLimit
{
    public Settings.ActiveMqEvaluationType EvaluationType { get; set; }
    public int WarningQuota { get; set; }
    public int ErrorQuota { get; set; }
}
