using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.LogFileParser.DataPipelines.AiDiagnostics.Monitoring.Models;

/// <summary>
/// Represents AI diagnostics data that can be included in a MonitorUnionType.
/// </summary>
public class AIDiagnosticsUnionType
{
    /// <summary>
    /// Gets or sets the status code indicating the health status of the resource.
    /// </summary>
    public ResourceStatusCodeDto StatusCode { get; set; }

    /// <summary>
    /// Gets or sets the interval in seconds from the configuration.
    /// </summary>
    public int IntervalInSeconds { get; set; }
}
