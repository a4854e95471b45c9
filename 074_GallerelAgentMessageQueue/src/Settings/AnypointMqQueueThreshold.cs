/*
 * Journal thresholds for an Anypoint MQ queue: an evaluation type with fixed limits and quotas.
 */
namespace Gallerel.Agent.MessageQueue.Settings;

public class AnypointMqQueueThreshold
{
    public EvaluationType EvaluationType { get; set; }
    public int WarningLimit { get; set; }
    public int ErrorLimit { get; set; }
    public int WarningQuota { get; set; }
    public int ErrorQuota { get; set; }
}
