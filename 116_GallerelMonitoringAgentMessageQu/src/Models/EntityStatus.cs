/*
 * Defines entity states; Active is zero, so it is the default.
 */
namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models
{
	public enum EntityStatus
	{
		Active,
		Disabled,
		SendDisabled,
		ReceiveDisabled,
		Unknown
	}
}
