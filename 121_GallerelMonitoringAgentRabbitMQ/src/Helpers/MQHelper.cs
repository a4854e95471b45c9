/*
 * Turns a queue depth into a percentage of its maximum depth; 30 of 120 gives 25.
 */
namespace Gallerel.MonitoringAgent.RabbitMQ.Helpers
{
	public static class MQHelper
	{
		internal static double GetUsagePercentage(int depth, int maxDepth)
		{
			return (double)depth / maxDepth * 100;
		}
	}
}
