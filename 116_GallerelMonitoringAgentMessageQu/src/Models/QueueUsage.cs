/*
 * Declares an internal class with no members, usable only inside this assembly.
 */
namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models
{
    internal class QueueUsage
    {
    }
}
