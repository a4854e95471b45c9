/*
 * Describes one host as the agent reports it: identity, type, tracking value, cluster, Windows
 * group, disabled and 32-bit flags, running state, counts of what it hosts, and the applications
 * it serves. IsRunning is nullable, so null is a third state beside true and false. The class
 * extends ServerScoped.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.Models
{
	/// <summary>
	/// Class BizTalkServiceHost.
	/// </summary>
	public class BizTalkServiceHost : ServerScoped
	{
		/// <summary>
		/// BizTalk Applications
		/// </summary>
		/// <value>The applications.</value>
		public List<BizTalkApplication> Applications { get; set; }

		/// <summary>
		/// Gets or sets the name of the cluster.
		/// </summary>
		/// <value>The name of the cluster.</value>
		public string ClusterName { get; set; }

		/// <summary>
		/// Description host in BizTalk Server Administration console.
		/// </summary>
		/// <value>The description.</value>
		public string Description { get; set; }

		public string Host { get; set; }
		public int HostId { get; set; }
		public int HostTracking { get; set; }
		public int HostType { get; set; }
		public bool IsDisabled { get; set; }
		public bool IsHost32BitOnly { get; set; }

		/// <summary>
		/// If the host instance is not running IsRunning equals <c>false.</c>
		/// </summary>
		/// <value><c>true</c> if this instance is running; otherwise, <c>false</c>.</value>
		public bool? IsRunning { get; set; }

		public string NTGroupName { get; set; }
		/// <summary>
		/// The three counts are stored values, not derived from Applications, so they keep whatever
		/// the loader set.
		/// </summary>
		public int NumberOfOrchestrations { get; set; }
		public int NumberOfReceiveLocations { get; set; }
		public int NumberOfSendPorts { get; set; }
	}
}
