/*
 * Builds an Anypoint MQ connection service bound to one configured broker.
 */
using Gallerel.Agent.MessageQueue.Settings;

namespace Gallerel.Agent.MessageQueue.DataPipelines.AnypointMq.Monitoring.Abstractions
{
    public interface IAnypointMqConnectionFactory
    {
        IAnypointMqConnectionService CreateConnectionManager(AnypointMqBroker broker);
    }
}
