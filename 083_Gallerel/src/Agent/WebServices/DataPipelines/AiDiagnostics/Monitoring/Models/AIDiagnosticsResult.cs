/*
 * Holds the latest AI diagnostics outcome, which the channel writer updates in place and which
 * keeps an Error or Warning until a manual clear is flagged.
 */
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.WebServices.DataPipelines.AiDiagnostics.Monitoring.Models;

public class AIDiagnosticsResult
{
    public string Analysis { get; set; } = string.Empty;
    public ResourceStatusCodeDto StatusCode { get; set; }
    public DateTime Timestamp { get; set; }
    public DateTime LastScanTimestamp { get; set; }
    public string LastScanResult { get; set; } = string.Empty;
    public bool IsManuallyCleared { get; set; }
    /// <summary>
    /// True for a held Error or Warning that has not been manually cleared.
    /// </summary>
    public bool IsPersistentError => (StatusCode == ResourceStatusCodeDto.Error || StatusCode == ResourceStatusCodeDto.Warning) && !IsManuallyCleared;
}
