/*
 * Lists five message kinds; an unset value defaults to Active, which is zero.
 */
namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models
{
	public enum ServiceBusResourceMessageType
	{
		Active,
		DeadLetter,
		Scheduled,
		DeadLetterSubQueue,
		MessageSubQueue
	}
}
