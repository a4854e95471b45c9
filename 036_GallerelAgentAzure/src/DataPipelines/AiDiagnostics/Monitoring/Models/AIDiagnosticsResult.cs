/*
 * Holds the current AI diagnostics status and its analysis text. It also records when the status
 * last changed and when the last scan ran, with that scan's result.
 */
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Azure.DataPipelines.AiDiagnostics.Monitoring.Models;

public class AIDiagnosticsResult
{
    public ResourceStatusCodeDto StatusCode { get; set; }
    public string Analysis { get; set; } = string.Empty;
    public DateTime Timestamp { get; set; }
    public DateTime LastScanTimestamp { get; set; }
    public string LastScanResult { get; set; } = string.Empty;
    public bool IsManuallyCleared { get; set; }

    /// <summary>
    /// True for an uncleared Critical or Warning. This is the same case in which
    /// WriteDataToTheChannelAsync ignores a Success.
    /// </summary>
    public bool IsPersistentError =>
        (StatusCode == ResourceStatusCodeDto.Critical || StatusCode == ResourceStatusCodeDto.Warning) && !IsManuallyCleared;
}
