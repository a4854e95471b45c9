using System;
using Gallerel.Agent.NonEvents.Services;

namespace Gallerel.Agent.NonEvents.DataPipelines.Abstractions
{
	/// <summary>
	/// Used by the message bus to identify the class / interface to call for handling of the outcome.
	/// AND
	/// Used by this process to fill the containing datatype for the Result posted back to Gallerel
	/// </summary>
	public abstract class MonitoringResultBase
	{
		/// <summary>
		/// These fields identify the configured monitor that the result is reported back for.
		/// </summary>
		public Guid ConfigurationId { get; set; }
		public string Application { get; set; } = string.Empty;
		public string Name { get; set; } = string.Empty;
		public string? Description { get; set; }
		public string? ApplicationDescription { get; set; }
		public int CategoryId { get; set; }
		/// <summary>
		/// Outcome is the collector's verdict. EvaluationErrorReason only adds the cause when the
		/// evaluation failed.
		/// </summary>
		public CollectorOutcome Outcome { get; set; }
		/// <summary>
		/// A named reason the A/B/C evaluation could not be carried out (ADR-081, ADR-085).
		/// Set only on an evaluation error; null otherwise.
		/// </summary>
		public FlowSearchFailureReason? EvaluationErrorReason { get; set; }
		/// <summary>
		/// When set, the result marks the monitor for removal and carries no collected data.
		/// </summary>
		public bool Delete { get; set; }
		/// <summary>
		/// True once the first collection cycle has completed for this monitor instance. Prevents
		/// PendingRecovering alerts from firing on agent restart for monitors that were in PendingRecovering state
		/// when the agent last stopped — the agent only alerts on transitions it has itself witnessed.
		/// </summary>
		public bool InitialCollectionComplete { get; set; }
	}
}
