using Gallerel.Agent.Mule.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.Mule.DataPipelines.CloudHubs.Monitoring.Models;
using Gallerel.Agent.Mule.DataPipelines.Hybrids.Monitoring.Models;
using Gallerel.Agent.Mule.DataPipelines.Mule.Monitoring.Models;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.Mule.DataPipelines;

/// <summary>
/// Defines a union type for monitoring data, encapsulating AI diagnostics, Mule, CloudHub and hybrid monitoring union types.
/// </summary>
public class MonitorUnionType : UnionTypeBase<SourceType>
{
    /// <summary>
    /// Both intervals are zero until set.
    /// </summary>
    public TimeSpan ResourceUpdateInterval { get; set; }
    public TimeSpan TimeItTookToCreate { get; set; }
    /// <summary>
    /// Each nested union type stays null unless assigned, so any of the four categories may be
    /// absent.
    /// </summary>
    public AIDiagnosticsUnionType AIDiagnosticsType { get; set; }
    public MuleMonitoringUnionType MuleMonitoringType { get; set; }
    public CloudHubMonitoringUnionType CloudHubMonitoringType { get; set; }
    public HybridMonitoringUnionType HybridMonitoringType { get; set; }
}
