using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.NonEvents.DataPipelines.AiDiagnostics.Monitoring.Models;
/// <summary>
/// Mutable diagnostics state that is updated in place by each scan; it keeps the last error until
/// that error is acknowledged.
/// </summary>
public class AIDiagnosticsResult
{
    /// <summary>
    /// Current status of the resource, e.g., OK, Warning, Error.
    /// </summary>
    public ResourceStatusCodeDto StatusCode { get; set; }

    /// <summary>
    /// Analysis performed by the AI Diagnostics, this can be a summary of the logs or any other relevant information.
    /// </summary>
    public string Analysis { get; set; } = string.Empty;

    /// <summary>
    /// Timestamp of the last time the result was updated.
    /// </summary>
    public DateTime Timestamp { get; set; }

    /// <summary>
    /// Timestamp of the last diagnostics scan, even if the result was unchanged.
    /// </summary>
    public DateTime LastScanTimestamp { get; set; }

    /// <summary>
    /// Short human-readable result of the last scan.
    /// </summary>
    public string LastScanResult { get; set; } = string.Empty;

    /// <summary>
    /// Set to <see langword="true"/> when the error has been acknowledged.
    /// </summary>
    public bool IsManuallyCleared { get; set; } = false;

    /// <summary>
    /// <see langword="true"/> when the diagnostics status represents an error or warning
    /// that has not been acknowledged.
    /// </summary>
    public bool IsPersistentError => (StatusCode is ResourceStatusCodeDto.Error or ResourceStatusCodeDto.Warning) && !IsManuallyCleared;
}
