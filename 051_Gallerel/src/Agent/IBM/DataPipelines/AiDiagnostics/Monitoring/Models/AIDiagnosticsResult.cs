using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.IBM.DataPipelines.AiDiagnostics.Monitoring.Models;

/// <summary>
/// Root object for AI Diagnostics result
/// </summary>
public class AIDiagnosticsResult
{

    /// <summary>
    /// Gets or sets the status code key.
    /// </summary>
    public ResourceStatusCodeDto StatusCode { get; set; }

    /// <summary>
    /// Gets or sets the timestamp.
    /// </summary>
    public DateTime Timestamp { get; set; }

    /// <summary>
    /// Gets or sets the last time the agent scanned for errors (even if no new errors were found).
    /// </summary>
    public DateTime LastScanTimestamp { get; set; }

    /// <summary>
    /// Gets or sets whether the error state was manually cleared by an operator.
    /// When true, the agent will not override the error status until new errors are detected.
    /// </summary>
    public bool IsManuallyCleared { get; set; } = false;

    /// <summary>
    /// Gets whether this result represents a persistent error state (Error or SeriousError).
    /// </summary>
    public bool IsPersistentError => (StatusCode == ResourceStatusCodeDto.Error || StatusCode == ResourceStatusCodeDto.ERROR) && !IsManuallyCleared;

    /// <summary>
    /// Gets or sets the analysis.
    /// </summary>
    public string Analysis { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the last scan result message (may differ from Analysis when no new errors are found).
    /// </summary>
    public string LastScanResult { get; set; } = string.Empty;
}
