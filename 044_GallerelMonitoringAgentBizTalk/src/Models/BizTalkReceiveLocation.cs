/*
 * Carries everything shown for one receive location: adapter, address, owning port and
 * application, host and candidate host instances, pipelines with their data configuration,
 * schedule, service window and tracking settings. The schedule and window strings are computed on
 * every read from the stored DateTime values, so setting the DateTime updates them. No property is
 * initialized, so lists and nested objects stay null until a caller sets them.
 */
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.ViewModels;
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.Models
{
	/// <summary>
	/// Class BizTalkReceiveLocation.
	/// </summary>
	public class BizTalkReceiveLocation : BizTalkArtifactWithLastModified
	{
		public string Adapter { get; set; }
		public string Address { get; set; }
		public string ApplicationName { get; set; }
		public string CategoryName { get; set; }
		/// <summary>
		/// Disabled and Enabled are stored separately, and nothing here keeps one the inverse of
		/// the other, so each must be set on its own.
		/// </summary>
		public bool Disabled { get; set; }
		public bool Enabled { get; set; }

		/// <summary>
		/// Is Service Window active? Valid for both Receive Ports and Receive Locations.
		/// </summary>
		/// <value><c>true</c> if [enable service window]; otherwise, <c>false</c>.</value>
		public bool EnableServiceWindow { get; set; }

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

		public string Handler { get; set; }
		public string HandlerHostName { get; set; }
		public int HandlerHostInstanceCount { get; set; }

		public int Index { get; set; }

		public List<PropertyObject> Properties { get; set; }

		/// <summary>
		/// Gets or sets the receive pipeline.
		/// </summary>
		/// <value>The receive pipeline.</value>
		public BizTalkPipeline ReceivePipeline { get; set; }

		/// <summary>
		/// Gets or sets the name of the receive port.
		/// </summary>
		/// <value>The name of the receive port.</value>
		public string ReceivePortName { get; set; }

		/// <summary>
		/// Each data-config list has its own Available flag, set independently of the list, so a
		/// true flag does not guarantee a non-null list.
		/// </summary>
		public List<PropertyObject> ReceivePortReceivePipelineDataConfig { get; set; }
		public bool ReceivePortReceivePipelineDataConfigAvailable { get; set; }

		public List<PropertyObject> ReceivePortSendPipelineDataConfig { get; set; }
		public bool ReceivePortSendPipelineDataConfigAvailable { get; set; }

		public DateTime ScheduleStart { get; set; }
		public bool ScheduleStartEnabled { get; set; }

		public DateTime ScheduleStop { get; set; }
		public bool ScheduleStopEnabled { get; set; }

		/// <summary>
		/// ScheduleStartTime comes from ToIsoUtc and ScheduleStartTimeUTC from ToReadableUtc. Both
		/// derive from ScheduleStart whether or not ScheduleStartEnabled is set, and the stop pair
		/// works the same way.
		/// </summary>
		public string ScheduleStartTime => ScheduleStart.ToIsoUtc();
		public string ScheduleStartTimeUTC => ScheduleStart.ToReadableUtc();
		public string ScheduleStopTime => ScheduleStop.ToIsoUtc();
		public string ScheduleStopTimeUTC => ScheduleStop.ToReadableUtc();

		/// <summary>
		/// Gets or sets the send pipeline.
		/// </summary>
		/// <value>The send pipeline.</value>
		public BizTalkPipeline SendPipeline { get; set; }

		/// <summary>
		/// The window strings keep only hours and minutes on a 24-hour clock, so 14:05:59 reads
		/// "14:05", an unset DateTime reads "00:00", and the date part is dropped.
		/// </summary>
		public string ServiceWindowStart => this.ServiceWindowStartTime.ToString("HH:mm");
		public string ServiceWindowStop => this.ServiceWindowStopTime.ToString("HH:mm");
		public DateTime ServiceWindowStartTime { get; set; }
		public DateTime ServiceWindowStopTime { get; set; }
		public string Status { get; set; }
		public string StatusIcon { get; set; }
		public Tracking TrackingSettings { get; set; }
	}
}
