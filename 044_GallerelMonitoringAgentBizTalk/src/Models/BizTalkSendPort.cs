/*
 * Carries everything shown for one send port: adapter, address, filters, host and candidate host
 * instances, pipelines, service window and tracking. It also holds flags saying which of the
 * enlist, start, stop and unenlist actions apply. Five members override base-class members as
 * plain auto-properties. Unlike on the receive location, the service window times are nullable,
 * and the window strings are recomputed on every read.
 */
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models.BizTalk;
using Gallerel.MonitoringAgent.BizTalk.ViewModels;
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.Models
{
	/// <summary>
	/// Class BizTalkSendPort.
	/// </summary>
	public class BizTalkSendPort : BizTalkArtifactWithLastModified
	{
		/// <summary>
		/// The override modifier requires these members to be virtual or abstract in the base
		/// class; here each is only a stored value with no extra logic.
		/// </summary>
		public override int PortStatus { get; set; }
		public override int TrackingValue { get; set; }

		/// <summary>
		/// Gets or sets the host identifier, null if the port is not disabled/stopped
		/// </summary>
		/// <value>The host identifier.</value>
		public override int? HostId { get; set; }
		public override int AdapterId { get; set; }
		public override bool IsTwoWay { get; set; }
		/// <summary>
		/// The four Action flags are stored values, not computed from PortStatus, so whoever fills
		/// the model decides which actions are enabled.
		/// </summary>
		public bool ActionEnlistEnabled { get; set; }

		public bool ActionStartEnabled { get; set; }

		public bool ActionStopEnabled { get; set; }

		public bool ActionUnenlistEnabled { get; set; }
		public string Adapter { get; set; }
		public string Address { get; set; }
		public string ApplicationName { get; set; }
		public string CategoryName { get; set; }

		/// <summary>
		/// Is Service Window active? Valid for both Send Ports and Send Port Groups.
		/// </summary>
		/// <value><c>true</c> if service window is enabled; otherwise, <c>false</c>.</value>
		public bool EnableServiceWindow { get; set; }

		/// <summary>
		/// Filter and Filters are two separate lists, and neither is copied into the other here.
		/// </summary>
		public List<FilterProperty> Filter { get; set; }
		public List<FilterProperty> Filters { get; set; }
		public string Handler { get; set; }

		public string HandlerHostName { get; set; }
		public int HandlerHostInstanceCount { get; set; }

		/// <summary>
		/// Gets or sets the host.
		/// </summary>
		/// <value>The host.</value>
		public HostViewModel Host { get; set; }

		/// <summary>
		/// Gets or sets the host instances, that can potentially host this artifact
		/// </summary>
		/// <value>The host instances.</value>
		public List<HostViewModel> HostInstances { get; set; }

		public int Index { get; set; }
		public bool IsDynamic { get; set; }

		public bool OrderedDelivery { get; set; }

		/// <summary>
		/// Gets or sets the properties.
		/// </summary>
		/// <value>The properties.</value>
		public List<PropertyObject> Properties { get; set; }

		/// <summary>
		/// Gets or sets the receive pipeline.
		/// </summary>
		/// <value>The receive pipeline.</value>
		public BizTalkPipeline ReceivePipeline { get; set; }

		/// <summary>
		/// Gets or sets the send pipeline.
		/// </summary>
		/// <value>The send pipeline.</value>
		public BizTalkPipeline SendPipeline { get; set; }

		/// <summary>
		/// The null-conditional operator makes each string null when its time is unset, so 09:30
		/// gives "09:30" but a missing time gives null rather than "00:00".
		/// </summary>
		public string ServiceWindowStart => ServiceWindowStartTime?.ToString("HH:mm");
		public string ServiceWindowStop => ServiceWindowStopTime?.ToString("HH:mm");
		public DateTime? ServiceWindowStartTime { get; set; }
		public DateTime? ServiceWindowStopTime { get; set; }
		public string Status { get; set; }
		public string StatusIcon { get; set; }
		public Tracking TrackingSettings { get; set; }
	}
}
