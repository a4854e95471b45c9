using Gallerel.Libraries.Agent.Dtos.Monitoring;
using System;

namespace Gallerel.Agent.LogFileParser.DataPipelines.AiDiagnostics.Monitoring.Models;

/// <summary>
/// Represents the AI diagnostics scan result for a monitored resource.
/// </summary>
public class AIDiagnosticsResult
{
    /// <summary>
    /// Gets or sets the status code indicating the health status of the resource.
    /// </summary>
    public ResourceStatusCodeDto StatusCode { get; set; }

    /// <summary>
    /// Gets or sets the timestamp of the last status change.
    /// </summary>
    public DateTime Timestamp { get; set; }

    /// <summary>
    /// Gets or sets the analysis result with diagnostic information.
    /// </summary>
    public string Analysis { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the last scan timestamp (UTC) for this specific resource.
    /// </summary>
    public DateTime LastScanTimestamp { get; set; }

    /// <summary>
    /// Gets or sets the last scan result message.
    /// </summary>
    public string LastScanResult { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets whether the warning has been manually cleared (ignored/verified by user).
    /// </summary>
    public bool IsManuallyCleared { get; set; }

    /// <summary>
    /// Gets a value indicating whether this result represents a persistent error state.
    /// </summary>
    public bool IsPersistentError =>
        (StatusCode == ResourceStatusCodeDto.Error || StatusCode == ResourceStatusCodeDto.Warning)
        && !IsManuallyCleared;
}
