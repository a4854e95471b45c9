using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Base.Data;

namespace Gallerel.MonitoringAgent.RabbitMQ.Models.Settings
{
	/// <summary>
	/// One monitored broker, reached through its management API at APIUri.
	/// </summary>
	public class QueueManager
	{
		public string Name { get; set; }
		public string Description { get; set; }
		public bool Enabled { get; set; } = true;
		public string APIUri { get; set; }
		public string Username { get; set; }
		public ProtectedString Password { get; set; }

		/// <summary>
		/// Seconds to wait on each API call.
		/// </summary>
		public int Timeout { get; set; }

		/// <summary>
		/// Defaults for every queue without a specific entry.
		/// </summary>
		public QuotaTimeLimit QueueQuota { get; set; }
		public Limit FreeDisk { get; set; }
		public QuotaLimit FreeMemory { get; set; }
		public List<SpecificQueue> SpecificQueues { get; set; } = new List<SpecificQueue>();
		public List<SpecificFreeDisk> SpecificFreeDisk { get; set; } = new List<SpecificFreeDisk>();
		public List<SpecificFreeMemory> SpecificFreeMemory { get; set; } = new List<SpecificFreeMemory>();
		public List<ExcludeFilter> ExcludeFilters { get; set; } = new List<ExcludeFilter>();
	}
}
