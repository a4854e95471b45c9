/*
 * Holds the settings for one monitor: a resource update interval and four nullable typed
 * sub-configurations, one per monitoring kind, all on top of the SourceType union base.
 */
using Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;
using Gallerel.Agent.NonEvents.DataPipelines.Agent.Models;
using Gallerel.Agent.NonEvents.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.NonEvents.DataPipelines.NonEvent.Models;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.NonEvents.DataPipelines;

public class MonitorUnionType : UnionTypeBase<SourceType>
{
	public TimeSpan ResourceUpdateInterval { get; set; }

	/// <summary>
	/// Null when unset. The other three typed properties are nullable in the same way, so callers
	/// must check each one before use.
	/// </summary>
	public AIDiagnosticsUnionType? AIDiagnosticsType { get; set; }

	public NonEventMonitoringUnionType? NonEventType { get; set; }

	public AckNakMonitoringUnionType? AckNakType { get; set; }

	public AgentMonitoringUnionType? AgentType { get; set; }
}
