using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.MessageQueue.DataPipelines.AiDiagnostics.Monitoring.Models;

/// <summary>
/// Event instance for the AI Analysis.
/// Created by the processor and sent to the Monitor Agent.
/// </summary>
public class AIDiagnosticsResult
{
	public ResourceStatusCodeDto StatusCode { get; set; }
	public string Analysis { get; set; } = string.Empty;
	public DateTime Timestamp { get; set; }
	public DateTime LastScanTimestamp { get; set; }
	public string LastScanResult { get; set; } = string.Empty;
	/// <summary>
	/// Once set, an OK scan may replace the stored error. Any overwrite of the result resets it to
	/// false.
	/// </summary>
	public bool IsManuallyCleared { get; set; }

	// Helper property to determine if this is an actual error requiring action
	public bool IsPersistentError => 
		(StatusCode == ResourceStatusCodeDto.Critical || StatusCode == ResourceStatusCodeDto.Warning) && 
		!IsManuallyCleared;
}
