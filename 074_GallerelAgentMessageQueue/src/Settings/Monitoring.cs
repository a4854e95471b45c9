/*
 * Monitoring section holding the global polling interval, the pipeline configuration, and one list
 * per broker kind: ActiveMQ, Anypoint MQ, Service Bus and MSMQ.
 */
using System.Text.Json.Serialization;

using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.MessageQueue.Settings;

public class Monitoring
{
    public int IntervalInSeconds { get; set; }

    public MonitorPipelinesConfiguration MonitorPipelinesConfiguration { get; set; } = new();

    /// <summary>
    /// These two lists are serialized under these exact key names.
    /// </summary>
    [JsonPropertyName("ActiveMQs")]
    public List<ActiveMqBroker> ActiveMqs { get; set; } = new();

    [JsonPropertyName("AnypointMQs")]
    public List<AnypointMqBroker> AnypointMqs { get; set; } = new();

    public List<ServiceBusOption> ServiceBuses { get; set; } = new();

    public List<MsmqComputer> Msmqs { get; set; } = new();
}
