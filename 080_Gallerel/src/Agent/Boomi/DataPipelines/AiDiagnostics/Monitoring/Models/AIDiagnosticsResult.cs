using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Boomi.DataPipelines.AiDiagnostics.Monitoring.Models;

/// <summary>
/// The latest AI diagnostics outcome, shared by the collector and the actions controller.
/// </summary>
public class AIDiagnosticsResult
{
    public ResourceStatusCodeDto StatusCode { get; set; }

    public string Analysis { get; set; } = string.Empty;

    /// <summary>
    /// When the status last changed.
    /// </summary>
    public DateTime Timestamp { get; set; }

    public DateTime LastScanTimestamp { get; set; }

    public bool IsManuallyCleared { get; set; }
}

public class AIDiagnosticsUnionType
{
    public ResourceStatusCodeDto StatusCode { get; set; }
}
