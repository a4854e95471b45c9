/*
 * Describes one pipeline artifact with its version, category, type name and assembly, plus a
 * Details object that the constructor creates so callers can fill it without a null check.
 */
using System;

namespace Gallerel.MonitoringAgent.BizTalk.Models
{
	/// <summary>
	/// Class BizTalkPipeline.
	/// </summary>
	public class BizTalkPipeline : BizTalkArtifact
	{
		public BizTalkPipeline()
		{
			this.Details = new Details();
		}

		/// <summary>
		/// Pipeline Visibile/Hidden
		/// </summary>
		/// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
		public bool Visible { get; set; }

		/// <summary>
		/// Gets or sets the details.
		/// </summary>
		/// <value>The details.</value>
		public Details Details { get; set; }

		public string Version { get; set; }
		/// <summary>
		/// Category is a raw number with no mapping in this class.
		/// </summary>
		public int Category { get; set; }
		public string Type { get; set; }
		public string Assembly { get; set; }
	}
}
