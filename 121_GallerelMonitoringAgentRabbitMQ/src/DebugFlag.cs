/*
 * Holds one process-wide debug switch, off until something sets it.
 */
namespace Gallerel.MonitoringAgent.RabbitMQ
{
	public static class DebugFlag
	{
		public static bool DebugMode { get; set; } = false;
	}
}
