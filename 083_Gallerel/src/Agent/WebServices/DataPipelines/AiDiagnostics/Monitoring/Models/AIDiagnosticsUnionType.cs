/*
 * Status and interval payload that the channel writer places in each queued AI diagnostics
 * message.
 */
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.WebServices.DataPipelines.AiDiagnostics.Monitoring.Models;

public class AIDiagnosticsUnionType
{
    public ResourceStatusCodeDto StatusCode { get; set; }
    public int IntervalInSeconds { get; set; }
}
