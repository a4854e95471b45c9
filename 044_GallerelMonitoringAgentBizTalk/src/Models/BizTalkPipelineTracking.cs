/*
 * Holds a pipeline's identity and its raw tracking bytes, and exposes four read-only flags decoded
 * from the first byte.
 */
using System;

namespace Gallerel.MonitoringAgent.BizTalk.Models
{
	/// <summary>
	/// Class BizTalkPipelineTracking.
	/// </summary>
	public class BizTalkPipelineTracking
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public int ApplicationId { get; set; }

		public int Category { get; set; }

		/// <summary>
		/// Each flag tests one bit of Tracking[0]: 8 after processing, 4 before processing, 2
		/// send/receive events and 1 port start/end. A first byte of 10 (8 + 2) makes this flag and
		/// the send/receive flag true and the other two false. Tracking must be non-null and
		/// non-empty, or reading any flag throws.
		/// </summary>
		public bool TrackEvents_MessageAfterPipelineProcessing
		{
			get
			{
				if ((this.Tracking[0] & 8) > 0)
				{
					return true;
				}

				return false;
			}
		}

		public bool TrackEvents_MessageBeforePipelineProcessing
		{
			get
			{
				if ((this.Tracking[0] & 4) > 0)
				{
					return true;
				}

				return false;
			}
		}

		public bool TrackEvents_MessageSendAndReceiveEvents
		{
			get
			{
				if ((this.Tracking[0] & 2) > 0)
				{
					return true;
				}

				return false;
			}
		}

		public bool TrackEvents_PortStartAndEndEvents
		{
			get
			{
				if ((this.Tracking[0] & 1) > 0)
				{
					return true;
				}

				return false;
			}
		}

		public byte[] Tracking { get; set; }

		public string Version { get; set; }
	}
}
