using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Database.DataPipelines.AiDiagnostics.Monitoring.Models;

/// <summary>
/// Mutable state shared across scans. ChannelWriterExtensions decides which fields a scan may
/// overwrite, so an unresolved error or warning survives later OK scans.
/// </summary>
public class AIDiagnosticsResult
{
    public ResourceStatusCodeDto StatusCode { get; set; }

    /// <summary>
    /// Holds the message of the scan that last set StatusCode, which is not necessarily the latest
    /// scan.
    /// </summary>
    public string Analysis { get; set; } = string.Empty;

    /// <summary>
    /// Timestamp of last status update. Use UTC for all timestamps.
    /// </summary>
    public DateTime Timestamp { get; set; }

    /// <summary>
    /// Timestamp of last scan (even if no errors found). Use UTC for all timestamps.
    /// </summary>
    public DateTime LastScanTimestamp { get; set; }

    /// <summary>
    /// Indicates if the error state was manually cleared.
    /// </summary>
    public bool IsManuallyCleared { get; set; }

    /// <summary>
    /// Indicates if the status is an error or warning that has not been manually cleared.
    /// </summary>
    public bool IsPersistentError => 
        (StatusCode == ResourceStatusCodeDto.Error || StatusCode == ResourceStatusCodeDto.Warning) && 
        !IsManuallyCleared;

    /// <summary>
    /// Last scan result message, even if it was "OK".
    /// </summary>
    public string LastScanResult { get; set; } = string.Empty;
}
