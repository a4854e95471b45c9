/*
 * Agent-wide settings layered on ServiceSettings: feature flags, filters, per-state instance
 * thresholds, tracking, health check, retention days, SQL timeout (30 seconds unless overridden)
 * and display options. Only the two filter lists are created by the constructor, so threshold and
 * configuration objects remain null until assigned. HighAvailability can be set only through the
 * constructor. The connection string, the full-tracking warning flag and the database flag have
 * internal setters, so only this assembly can change them. InstancesByService is read and written
 * in JSON under the name SuspendedInstancesByService.
 */
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings;
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.Models
{
	/// <summary>
	/// Class ExtendedServiceSettings.
	/// </summary>
	public class ExtendedServiceSettings : ServiceSettings
	{
		/// <summary>
		/// There is no parameterless constructor, so when Newtonsoft.Json creates this type from
		/// JSON it uses this one. It fills both parameters from JSON properties with matching
		/// names, which is how HighAvailability gets a value despite its private setter.
		/// </summary>
		public ExtendedServiceSettings(bool highAvailability, string highAvailabilityNodeName)
		{
			// Both filter lists start empty, so code can add to them or iterate them without a
			// null check unless a setter later assigns null.
			this.ApplicationFilters = new List<BizTalkFilter>();
			this.ResourceFilters = new List<BizTalkFilter>();
			// HighAvailability's setter is private, so this assignment is the only place its value
			// is set.
			this.HighAvailability = highAvailability;
			// HighAvailabilityNodeName keeps a public setter, so unlike HighAvailability it can
			// change after construction.
			this.HighAvailabilityNodeName = highAvailabilityNodeName;
		}

		/// <summary>
		/// SQL Command Timeout in seconds for all SQL queries against the BizTalk databases.
		/// </summary>
		/// <value>The SQL command timeout in seconds.</value>
		public int SqlCommandTimeoutSeconds { get; set; } = 30;

		/// <summary>
		/// Are many agents trying to access the same instance of BizTalk Monitor?
		/// </summary>
		/// <value><c>true</c> if [high availability]; otherwise, <c>false</c>.</value>
		public bool HighAvailability { get; private set; }

		/// <summary>
		/// What is the Environment variable for choosing what node to sed with agent - specified with Environment parameter - default Environment.MachineName
		/// </summary>
		/// <value>The name of the high availability node.</value>
		public string HighAvailabilityNodeName { get; set; }

		/// <summary>
		/// Gets or sets the active instances threshold.
		/// </summary>
		/// <value>The active instances threshold.</value>
		public ActiveInstancesThreshold ActiveInstancesThreshold { get; set; }

		public List<BizTalkFilter> ApplicationFilters { get; set; }

		/// <summary>
		/// Are we auditing messages and so on? true or false - default = false
		/// </summary>
		/// <value>The add audit messages.</value>
		public bool AuditIsEnabled { get; set; }

		/// <summary>
		/// CSVDelimiter and CultureInfo are raw strings; nothing here validates them or turns them
		/// into a delimiter or culture object.
		/// </summary>
		public string CSVDelimiter { get; set; }
		public string CultureInfo { get; set; }

		/// <summary>
		/// Number of Days to keep ABTH records in audit database. If not specified defaults to 30 days.
		/// </summary>
		/// <value>The days to keep audit instances.</value>
		public int DaysToKeepAudits { get; set; }

		/// <summary>
		/// DaysToKeepSuspendedHistory has no initializer, so it is 0 unless configured.
		/// </summary>
		public int DaysToKeepSuspendedHistory { get; set; }

		/// <summary>
		/// Gets or sets the dehydrated instances threshold.
		/// </summary>
		/// <value>The dehydrated instances threshold.</value>
		public DehydratedInstancesThreshold DehydratedInstancesThreshold { get; set; }

		/// <summary>
		/// Is BizTalk Monitor enabled.
		/// </summary>
		/// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
		public bool Enabled { get; set; }

		/// <summary>
		/// Gets or sets the health check configuration.
		/// </summary>
		/// <value>The health check configuration.</value>
		public HealthCheckConfiguration HealthCheckConfiguration { get; set; }

		public bool HostLookupIPv4 { get; set; }

		/// <summary>
		/// Gets a value indicating whether [instances by service].
		/// </summary>
		/// <value><c>true</c> if [instances by service]; otherwise, <c>false</c>.</value>
		[Newtonsoft.Json.JsonProperty("SuspendedInstancesByService")]
		public bool InstancesByService { get; set; }

		/// <summary>
		/// Gets the monitor agent connection string.
		/// </summary>
		/// <value>The monitor agent connection string.</value>
		public string MonitorAgentConnectionString { get; internal set; }

		/// <summary>
		/// Is this agent configured to send Pipeline warningds for messages with full tracking.
		/// Warning is only sent if all artifacts in routed is using full tracking. Default is [false]
		/// </summary>
		/// <value><c>true</c> if [pipeline warn for full tracking]; otherwise, <c>false</c>.</value>
		public bool PipelineWarnForFullTracking { get; internal set; }

		/// <summary>
		/// If a Pipeline is running without any tracking, should we send warnings for that. Defaults to [false]
		/// and only warns for full tracks.
		/// </summary>
		/// <value><c>true</c> if [pipeline warn for missing tracking]; otherwise, <c>false</c>.</value>
		public bool PipelineWarnForMissingTracking { get; set; }

		/// <summary>
		/// Each threshold property has no initializer and is not created by the constructor, so it
		/// is null until set and readers must handle that.
		/// </summary>
		public ReadyToRunInstancesThreshold ReadyToRunInstancesThreshold { get; set; }

		public List<BizTalkFilter> ResourceFilters { get; set; }
		public RetryingInstancesThreshold RetryingInstancesThreshold { get; set; }
		public ScheduledInstancesThreshold ScheduledInstancesThreshold { get; set; }


		/// <summary>
		/// If true, the suspended instances page will show the message body in the context window.
		/// This should <b>not</b> be enabled in production environments as it can expose sensitive information.
		/// </summary>
		public bool SuspendedMessagesBodyVisibility { get; set; }

		/// <summary>
		/// If true, the suspended instances page will show the message context in the context window. 
		/// This should <b>not</b> be enabled in production environments as it can expose sensitive information.
		/// </summary>
		public bool SuspendedMessagesContextVisibility { get; set; }
		public SuspendedInstancesThreshold SuspendedInstancesThreshold { get; set; }

		/// <summary>
		/// Gets or sets the tracking.
		/// </summary>
		/// <value>The tracking.</value>
		public Gallerel.MonitoringAgent.BizTalk.Models.TrackingSettings.Tracking Tracking { get; set; }
		/// <summary>
		/// UseDetailedDescription has no initializer, so it starts false.
		/// </summary>
		public bool UseDetailedDescription { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [use monitor agent instance database].
		/// </summary>
		/// <value><c>true</c> if [use monitor agent instance database]; otherwise, <c>false</c>.</value>
		public bool UseMonitorAgentDatabase { get; internal set; }
	}
}
