/*
 * Kinds of resource that hold messages: queue or topic.
 */
namespace Gallerel.MonitoringAgent.MessageQueue.Base.Models.ViewModels;

public enum ServiceBusResourceType
{
    Queue,
    Topic
}
