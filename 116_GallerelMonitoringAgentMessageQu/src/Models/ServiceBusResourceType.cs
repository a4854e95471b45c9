/*
 * Tells queues from topics; Queue is zero, so it is the default.
 */
namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models
{
	public enum ServiceBusResourceType
	{
		Queue,
		Topic
	}
}
