/*
 * Mutable diagnostics state shared by AI diagnostic writers: the latest analysis with its status
 * and time, plus when the last scan ran and what it found.
 */
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.NonEvents.DataPipelines.AiDiagnostics.Monitoring.Models
{
    /// <summary>
    /// Internal, shared diagnostics model used by all AI diagnostic services.
    /// Tracks both the latest diagnostic result and the last successful scan metadata.
    /// </summary>
    public class AIDiagnosticsResult
    {
        public string Analysis { get; set; } = string.Empty;
        public ResourceStatusCodeDto StatusCode { get; set; }
        public DateTime Timestamp { get; set; }

        public DateTime LastScanTimestamp { get; set; }
        public string LastScanResult { get; set; } = string.Empty;

        /// <summary>
        /// Set means a held Error or Warning no longer survives an Ok scan in the channel writer.
        /// </summary>
        public bool IsManuallyCleared { get; set; }

        /// <summary>
        /// True while an Error or Warning is held and not cleared, which is the state the channel
        /// writer keeps through an Ok scan.
        /// </summary>
        public bool IsPersistentError =>
            (StatusCode == ResourceStatusCodeDto.Error || StatusCode == ResourceStatusCodeDto.Warning) &&
            !IsManuallyCleared;
    }
}
