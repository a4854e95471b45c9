/*
 * Carries only the AI diagnostics status inside a MonitorUnionType message.
 */
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Mule.DataPipelines.AiDiagnostics.Monitoring.Models;

public class AIDiagnosticsUnionType
{
    public ResourceStatusCodeDto StatusCode { get; set; }
}
