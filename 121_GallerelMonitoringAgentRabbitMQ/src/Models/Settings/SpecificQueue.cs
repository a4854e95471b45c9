namespace Gallerel.MonitoringAgent.RabbitMQ.Models.Settings
{
	/// <summary>
	/// Thresholds for one queue, found by its virtual host and name.
	/// </summary>
	public class SpecificQueue : QuotaTimeLimit
	{
		public string VirtualHostName { get; set; } = "/";
		public string Name { get; set; }
		public string Description { get; set; }
	}
}
