using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.NonEvents.Models.ViewModels;

/// <summary>
/// View model for AI diagnostics details page.
/// </summary>
public class AiDiagnosticsDetailsViewModel
{
    /// <summary>
    /// Gets or sets the overall status code.
    /// </summary>
    public ResourceStatusCodeDto StatusCode { get; set; }

    /// <summary>
    /// Gets or sets the status text (OK, WARNING, ERROR).
    /// </summary>
    public string StatusText { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the status CSS class.
    /// </summary>
    public string StatusClass { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the status icon.
    /// </summary>
    public string StatusIcon { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the timestamp of last analysis.
    /// </summary>
    public DateTime Timestamp { get; set; }

    /// <summary>
    /// Gets or sets the last analyzed date and time.
    /// </summary>
    public string LastAnalyzed { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the schedule scan interval in minutes.
    /// </summary>
    public int ScanInterval { get; set; }

    /// <summary>
    /// Gets or sets the "What Went Wrong" analysis section.
    /// </summary>
    public string WhatWentWrong { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the "Why It Matters" analysis section.
    /// </summary>
    public string WhyItMatters { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the "Next Steps" analysis section.
    /// </summary>
    public string NextSteps { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the raw unparsed analysis text.
    /// </summary>
    public string RawAnalysis { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets whether AI diagnostics is configured and running.
    /// </summary>
    public bool IsConfigured { get; set; }

    /// <summary>
    /// Gets or sets whether the analysis contains any data.
    /// </summary>
    public bool HasAnalysis { get; set; }
}
