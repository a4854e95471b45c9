using Gallerel.Agent.WebServices.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.WebServices.DataPipelines.WebServices.Monitoring.Models;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.WebServices.DataPipelines;

/// <summary>
/// One monitoring message: Type tells which of the payloads is set.
/// </summary>
public class MonitorUnionType : UnionTypeBase<SourceType>
{
    public TimeSpan ResourceUpdateInterval { get; set; }

    public AIDiagnosticsUnionType? AIDiagnosticsType { get; set; }

    public WebServiceMonitoringData? WebServiceMonitoringType { get; set; }
}

/// <summary>
/// The log pipeline's message; this agent sends no log data.
/// </summary>
public class LogUnionType : UnionTypeBase<SourceType>
{
}
