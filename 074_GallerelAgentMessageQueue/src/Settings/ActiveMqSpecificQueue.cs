/*
 * Per-queue override for an ActiveMQ broker. The limit and time-span fields are nullable, so an
 * unset value can be told apart from zero.
 */
namespace Gallerel.Agent.MessageQueue.Settings;

public class ActiveMqSpecificQueue
{
    public Guid ConfigurationId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public ActiveMqEvaluationType EvaluationType { get; set; }
    public int? WarningLimit { get; set; }
    public int? ErrorLimit { get; set; }
    public TimeSpan? WarningTimeSpan { get; set; }
    public TimeSpan? ErrorTimeSpan { get; set; }
}
