namespace Gallerel.MonitoringAgent.RabbitMQ.Models.Settings
{
	/// <summary>
	/// A regular expression; queues whose name matches an enabled filter are not monitored.
	/// </summary>
	public class ExcludeFilter
	{
		public bool Enabled { get; set; } = true;
		public string Filter { get; set; }
	}
}
