using System;

namespace Gallerel.MonitoringAgent.BizTalk.Models
{
	/// <summary>
	/// One row describing a BizTalk SQL Server Agent job (or BizTalk jobs
	/// table) that is <b>expected</b> to be present on the BizTalk message
	/// box database, plus the metadata needed to evaluate its state and
	/// give the operator actionable guidance.
	/// </summary>
	internal class BizTalkSqlAgentJobDefinition
	{
		/// <summary>
		/// Gets or sets the canonical (protected) name. For an Agent job this
		/// is the job name in <c>msdb</c>; for a BizTalk Jobs entry this is
		/// the <c>nName</c> value stored in the <c>dtasp_</c> work table.
		/// </summary>
		public string CanonicalName { get; set; }

		/// <summary>
		/// Gets or sets a cleaner display name used in card titles and the
		/// "what is this job?" content. Defaults to <see cref="CanonicalName"/>.
		/// </summary>
		public string TypicalName { get; set; }

		/// <summary>
		/// Gets or sets how the job is monitored (Agent vs BizTalk Jobs
		/// table).
		/// </summary>
		public MonitoringBehavior Behavior { get; set; }

		/// <summary>
		/// Gets or sets whether this job is expected to be enabled by
		/// default. <c>null</c> means "we expect the schedule but not the
		/// enabled flag" &#x2013; used for BizTalk Jobs entries whose
		/// enablement is driven by server performance counters rather than
		/// the <c>IsEnabled</c> column of <c>dtasp_DefaultJobs</c>.
		/// </summary>
		public bool? ExpectedEnabled { get; set; }

		/// <summary>
		/// Gets or sets the BizTalk Server release in which this job first
		/// appeared (best effort, based on Microsoft documentation).
		/// </summary>
		public string IntroducedInProduct { get; set; }

		/// <summary>
		/// Gets or sets the minimum BizTalk Message Box schema version (via
		/// <c>sp_btf_GetDBVersion</c>) required to expect this job to exist.
		/// <c>null</c> means always.
		/// </summary>
		public Version MinDatabaseVersion { get; set; }

		/// <summary>
		/// Gets or sets a human readable default schedule description, for
		/// example <c>"Hourly at :00"</c> or <c>"Daily at 02:00 UTC"</c>.
		/// </summary>
		public string DefaultSchedule { get; set; }

		/// <summary>
		/// Gets or sets a short summary of what the job does.
		/// </summary>
		public string WhatItDoes { get; set; }

		/// <summary>
		/// Gets or sets a typical expected duration, for example
		/// <c>"Usually a few seconds"</c>.
		/// </summary>
		public string ExpectedDuration { get; set; }

		/// <summary>
		/// Gets or sets the consequence of this job failing or being disabled.
		/// </summary>
		public string WhatToMonitor { get; set; }
	}
}
