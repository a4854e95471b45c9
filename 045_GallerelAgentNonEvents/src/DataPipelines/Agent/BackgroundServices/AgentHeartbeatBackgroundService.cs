using Microsoft.Extensions.DependencyInjection;

namespace Gallerel.Agent.NonEvents.DataPipelines.Agent.BackgroundServices;

using Gallerel.Agent.NonEvents.DataPipelines.Agent;
using Gallerel.Agent.NonEvents.Settings;

/// <summary>
/// Background service that periodically collects agent heartbeat data for the agent status topic.
/// Its collection cadence follows the global monitoring interval,
/// clamped to a minimum of 60 seconds.
/// </summary>
public sealed class AgentHeartbeatBackgroundService : Gallerel.Libraries.Agent.BackgroundServices.DataCollectorBackgroundService<AgentHeartbeatDataCollector, MonitorUnionType, AgentSettingsModel>
{
    public AgentHeartbeatBackgroundService(
        Microsoft.Extensions.Logging.ILogger<AgentHeartbeatBackgroundService> logger,
        Microsoft.Extensions.Options.IOptionsMonitor<AgentSettingsModel> optionsMonitor,
        AgentHeartbeatDataCollector dataCollector,
        System.Threading.Channels.ChannelWriter<MonitorUnionType> channelWriter)
        : base(logger, optionsMonitor, dataCollector, channelWriter)
    {
    }

    /// <inheritdoc/>
    protected override System.TimeSpan GetInterval(AgentSettingsModel settings)
    {
        // Must match the collector's own minimum so the collection cadence and the advertised
        // ResourceUpdateInterval agree.
        const int MinimumIntervalSeconds = 60;
        // Read from the settings passed in, so the cadence can follow a changed interval without a
        // restart; a 45-second setting runs every 60 seconds, a 120-second setting every 120.
        return System.TimeSpan.FromSeconds(System.Math.Max(MinimumIntervalSeconds, settings.Monitoring.IntervalInSeconds));
    }
}
