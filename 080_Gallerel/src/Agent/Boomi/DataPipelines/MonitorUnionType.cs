using Gallerel.Agent.Boomi.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.Boomi.DataPipelines.Boomi.Monitoring.Models;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.Boomi.DataPipelines;

/// <summary>
/// One message on the monitoring channel: Boomi platform data or the AI diagnostics outcome.
/// </summary>
public class MonitorUnionType : UnionTypeBase<SourceType>
{
    public TimeSpan ResourceUpdateInterval { get; set; }

    public BoomiMonitoringUnionType? BoomiMonitoringType { get; set; }

    public AIDiagnosticsUnionType AIDiagnosticsType { get; set; } = new();
}

/// <summary>
/// The log channel's message; the agent has no log pipeline of its own.
/// </summary>
public class LogUnionType : UnionTypeBase<SourceType>
{
}
