/*
 * Selects a monitoring source through the SourceType union it inherits. It also carries a resource
 * update interval and one nested union per monitoring kind: AI diagnostics, non-event, ACK/NAK and
 * agent.
 */
using System;
using Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;
using Gallerel.Agent.NonEvents.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.NonEvents.DataPipelines.Agent.Models;
using Gallerel.Agent.NonEvents.DataPipelines.NonEvent.Models;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.NonEvents.DataPipelines;

/// <summary>
/// Union type for selecting Monitoring source type.
/// </summary>
public class MonitorUnionType : UnionTypeBase<SourceType>
{
    /// <summary>
    /// Holds TimeSpan.Zero when not set.
    /// </summary>
    public TimeSpan ResourceUpdateInterval { get; set; }
    public AIDiagnosticsUnionType AIDiagnosticsType { get; set; }
    public NonEventMonitoringUnionType NonEventType { get; set; }
    public AckNakMonitoringUnionType AckNakType { get; set; }
    public AgentMonitoringUnionType AgentType { get; set; }
}
