/*
 * Payload of an AI diagnostics channel message: the reported status, the update interval in
 * seconds, and an initial-collection flag.
 */
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.NonEvents.DataPipelines.AiDiagnostics.Monitoring.Models
{
    /// <summary>
    /// Result of the diagnostics
    /// </summary>
    public class AIDiagnosticsUnionType
    {
        public ResourceStatusCodeDto StatusCode { get; set; } = default;

        public int IntervalInSeconds { get; set; } = default!;

        public bool InitialCollectionComplete { get; set; }
    }
}
