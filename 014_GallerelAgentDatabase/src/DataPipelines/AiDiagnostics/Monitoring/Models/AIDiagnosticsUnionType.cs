/*
 * Status code and interval in seconds that the AI diagnostics channel writer attaches to each
 * MonitorUnionType it sends.
 */
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Database.DataPipelines.AiDiagnostics.Monitoring.Models;

public class AIDiagnosticsUnionType
{
    public ResourceStatusCodeDto StatusCode { get; set; }

    public int IntervalInSeconds { get; set; }
}
