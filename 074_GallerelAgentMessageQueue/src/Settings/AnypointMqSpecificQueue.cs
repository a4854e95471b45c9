/*
 * Per-queue override on an Anypoint MQ broker. It inherits the full threshold set and can
 * optionally carry journal thresholds.
 */
namespace Gallerel.Agent.MessageQueue.Settings;

public class AnypointMqSpecificQueue : QuotaTimeLimit
{
    public Guid ConfigurationId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public AnypointMqQueueThreshold? Journal { get; set; }
}
