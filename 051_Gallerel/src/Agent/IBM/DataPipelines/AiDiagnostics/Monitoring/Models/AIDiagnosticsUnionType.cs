/*
 * Payload of one AI Diagnostics data point: the stored status and the check interval.
 */
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.IBM.DataPipelines.AiDiagnostics.Monitoring.Models;
public class AIDiagnosticsUnionType
{
    public ResourceStatusCodeDto StatusCode { get; set; }

    public int IntervalInSeconds { get; set; }

    /// <summary>
    /// The channel writer shown here leaves this at false.
    /// </summary>
    public bool InitialCollectionComplete { get; set; } = false;
}
