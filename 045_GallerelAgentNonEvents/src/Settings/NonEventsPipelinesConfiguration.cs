using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.NonEvents.Settings;

/// <summary>
/// "Monitor Pipelines" of this agent: the channel settings plus how many Non-Event and ACK/NAK
/// views are evaluated at once (at least 1, default 2; the collectors cap it at 4).
/// </summary>
/// <remarks>
/// Section: <c>Settings.Monitoring.MonitorPipelinesConfiguration</c>.
/// </remarks>
public class NonEventsPipelinesConfiguration : MonitorPipelinesConfiguration
{
	public int NonEventViewsMaxParallelism { get; set; } = 2;

	public int AckNakViewsMaxParallelism { get; set; } = 2;
}
