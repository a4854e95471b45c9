/*
 * Data carrier holding only the integer id of a monitor agent.
 */
namespace Gallerel.Service.MonitoringServiceCore.ApiController
{
	public class SyncMonitorAgentDto
	{
		public int monitorAgentId { get; set; }
	}
}
