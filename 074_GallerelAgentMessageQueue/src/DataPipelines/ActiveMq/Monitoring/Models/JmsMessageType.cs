namespace Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Models;

/// <summary>
/// The JMS body kind of a browsed ActiveMQ message.
/// </summary>
public enum JmsMessageType
{
    Bytes,
    Map,
    Object,
    Stream,
    Message,
    Text
}
