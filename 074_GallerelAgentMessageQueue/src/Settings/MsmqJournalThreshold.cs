/*
 * Journal queue thresholds for MSMQ: an evaluation type with fixed limits and percentage quotas.
 */
namespace Gallerel.Agent.MessageQueue.Settings;

public class MsmqJournalThreshold
{
    public MsmqEvaluationType EvaluationType { get; set; }
    public int WarningLimit { get; set; }
    public int ErrorLimit { get; set; }
    public int WarningQuota { get; set; }
    public int ErrorQuota { get; set; }
}
