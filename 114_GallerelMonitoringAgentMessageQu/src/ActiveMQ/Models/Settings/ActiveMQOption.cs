/*
 * Settings for one ActiveMQ connection: broker address, optional user and password, and lists that
 * narrow which queues are covered, on top of whatever QuotaTimeLimit defines.
 */
using Gallerel.Libraries.Models.Generic.Base.Data;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.MessageQueue.ActiveMQ.Models.Settings
{
	public class ActiveMQOption : QuotaTimeLimit
	{
		/// <summary>
		/// New instances start enabled; the three lists are not created here and stay null until
		/// assigned.
		/// </summary>
		public ActiveMQOption()
		{
			this.Enabled = true;
		}

		public bool Enabled { get; set; }

		public string Name { get; set; }

		public string Description { get; set; }

		/// <summary>The broker URI, e.g. tcp://127.0.0.1:61616.</summary>
		public string ConnectionString { get; set; }

		public bool UseAuthentication { get; set; }

		public string User { get; set; }

		public ProtectedString Password { get; set; }

		public List<ExcludeFilter> ExcludeFilters { get; set; }

		public List<ExcludeName> ExcludedQueues { get; set; }

		public List<SpecificQueue> SpecificQueues { get; set; }
	}
}
