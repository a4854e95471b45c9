/*
 * Carries the status code and the refresh interval, in seconds, for one AI diagnostics monitor
 * item.
 */
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.MessageQueue.DataPipelines.AiDiagnostics.Monitoring.Models;

public class AIDiagnosticsUnionType
{
	public ResourceStatusCodeDto StatusCode { get; set; }

	public int IntervalInSeconds { get; set; }

}
