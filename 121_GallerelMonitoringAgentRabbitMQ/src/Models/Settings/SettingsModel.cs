using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.RabbitMQ.Models.Settings
{
	/// <summary>
	/// Root settings. Brokers lists every broker to monitor, each as a QueueManager.
	/// </summary>
	public class SettingsModel
	{
		public string Environment { get; set; }


		public bool Debug { get; set; }

        public string Version { get; set; }

        public string CultureInfo { get; set; }

		/// <summary>
		/// List of MQ brokers to monitor.
		/// </summary>
		public List<QueueManager> Brokers { get; set; }
	}
}
