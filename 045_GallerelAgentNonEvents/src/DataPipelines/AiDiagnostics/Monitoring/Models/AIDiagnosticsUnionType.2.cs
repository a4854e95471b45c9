using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.NonEvents.DataPipelines.AiDiagnostics.Monitoring.Models;
/// <summary>
/// Channel payload for the diagnostics pipeline, carrying the status of a single scan.
/// </summary>
public class AIDiagnosticsUnionType
{
    /// <summary>
    /// Diagnostics status of the resource (e.g., OK, Warning, Error), based on log entries analysis.
    /// </summary>
    public ResourceStatusCodeDto StatusCode { get; set; }

    /// <summary>
    /// Also copied into the message's ResourceUpdateInterval as a TimeSpan, so both carry the same
    /// number of seconds.
    /// </summary>
    public int IntervalInSeconds { get; set; }

    public bool InitialCollectionComplete { get; set; }
}
