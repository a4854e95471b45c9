/*
 * Holds the status and interval published as the AI diagnostics part of a MonitorUnionType.
 */
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Azure.DataPipelines.AiDiagnostics.Monitoring.Models;

public class AIDiagnosticsUnionType
{
    public ResourceStatusCodeDto StatusCode { get; set; }
    public int IntervalInSeconds { get; set; }
    public bool InitialCollectionComplete { get; set; }
}
