/*
 * Keeps the agent's in-memory performance state as rolling statistic histories paired with summary
 * metrics. Throttling has histories and metrics per string key, and suspended instances have them
 * per Guid key. Spool and tracking data each have one history and one metrics object. The
 * constructor creates every collection, so a fresh instance never holds a null one. Nothing here
 * locks, and IsUpdating is a plain flag that callers set and read themselves.
 */
using Gallerel.Libraries.Models.Generic.Queues;
using Gallerel.MonitoringAgent.BizTalk.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.BizTalk.Models.Metrics;
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.Models
{
	/// <summary>
	/// Class BizTalkPerformanceCounters.
	/// </summary>
	public class BizTalkPerformanceCounters
	{
		public BizTalkPerformanceCounters()
		{
			ThrottlingLastHistory = new Dictionary<string, FixedSizedQueue<IStatistic>>();
			// Each history dictionary is separate from its metrics dictionary: adding a key to one
			// does not add it to the other, so a lookup by key must not assume both hold it.
			SuspendedInstancesLastHistory = new Dictionary<Guid, FixedSizedQueue<IStatistic>>();

			// Default 5 * 60 seconds history.
			SpoolHistory = new FixedSizedQueue<IStatistic>(300);
			TrackingDataHistory = new FixedSizedQueue<IStatistic>(300);

			ThrottlingMetrics = new Dictionary<string, ValueMetrics>();
			SuspendedInstancesMetrics = new Dictionary<Guid, ValueMetrics>();

			SpoolMetrics = new ValueMetrics();
			TrackingDataMetrics = new ValueMetrics();
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is updating.
		/// </summary>
		/// <value><c>true</c> if this instance is updating; otherwise, <c>false</c>.</value>
		public bool IsUpdating { get; set; }

		/// <summary>
		/// Only this assembly can replace this dictionary, while any caller may swap the other
		/// three maps.
		/// </summary>
		public Dictionary<Guid, FixedSizedQueue<IStatistic>> SuspendedInstancesLastHistory { get; internal set; }
		public Dictionary<Guid, ValueMetrics> SuspendedInstancesMetrics { get; set; }
		public Dictionary<string, FixedSizedQueue<IStatistic>> ThrottlingLastHistory { get; set; }
		public Dictionary<string, ValueMetrics> ThrottlingMetrics { get; set; }

		public FixedSizedQueue<IStatistic> SpoolHistory { get; set; }
		public ValueMetrics SpoolMetrics { get; set; }

		public FixedSizedQueue<IStatistic> TrackingDataHistory { get; set; }
		public ValueMetrics TrackingDataMetrics { get; set; }
	}
}
