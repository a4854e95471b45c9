/*
 * Hosts the agent performance collector in the generic collector background service and supplies
 * the collector, the channel writer and the settings monitor to the base class. It overrides only
 * the interval, which is taken from the monitoring interval with a 60-second floor.
 */
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.BackgroundServices;
using Gallerel.Agent.NonEvents.DataPipelines.Agent;
using Gallerel.Agent.NonEvents.Settings;

namespace Gallerel.Agent.NonEvents.DataPipelines.Agent.BackgroundServices;

/// <summary>
/// Background service that runs the Agent performance data collector.
/// </summary>
public sealed class AgentPerformanceBackgroundService : DataCollectorBackgroundService<AgentPerformanceDataCollector, MonitorUnionType, AgentSettingsModel>
{
    public AgentPerformanceBackgroundService(
        ILogger<AgentPerformanceBackgroundService> logger,
        IOptionsMonitor<AgentSettingsModel> optionsMonitor,
        AgentPerformanceDataCollector dataCollector,
        ChannelWriter<MonitorUnionType> channelWriter)
        : base(logger, optionsMonitor, dataCollector, channelWriter)
    {
    }

    /// <summary>
    /// Uses the same 60-second floor as the collector's EffectiveInterval, for example 45s becomes
    /// 60s, so both report the same interval for the same settings.
    /// </summary>
    protected override TimeSpan GetInterval(AgentSettingsModel settings)
        => TimeSpan.FromSeconds(Math.Max(60, settings.Monitoring.IntervalInSeconds));
}
