/*
 * Carries one monitor configuration on the union base keyed by SourceType: a resource update
 * interval as a TimeSpan, plus separate payloads for AI diagnostics and IBMMQ monitoring.
 */
#nullable disable
namespace Gallerel.Agent.IBM.DataPipelines;

using Gallerel.Agent.IBM.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.IBM.DataPipelines.IBMMQ.Monitoring.Models;
using Gallerel.Libraries.Agent.Abstractions;

/// <summary>
/// The Monitor union type.
/// </summary>
public class MonitorUnionType : UnionTypeBase<SourceType>
{
    public TimeSpan ResourceUpdateInterval { get; set; }
    public AIDiagnosticsUnionType AIDiagnosticsType { get; set; }
    public IBMMQMonitoringUnionType IBMMQMonitoringType { get; set; }
}
