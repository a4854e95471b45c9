/*
 * Hosts the Anypoint MQ collector and hands the logger, settings monitor, collector and channel
 * writer unchanged to the shared base class; its only logic of its own is the length of the
 * interval.
 */
using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging.BackgroundServices;

/// <summary>
/// Background service for collecting data from AnypointMq data source.
/// </summary>
public class AnypointMqLoggingDataCollectorBackgroundService : DataCollectorBackgroundService<AnypointMqDataCollector, LogUnionType, AgentSettingsModel>
{
    public AnypointMqLoggingDataCollectorBackgroundService(
            ILogger<DataCollectorBackgroundService<AnypointMqDataCollector, LogUnionType, AgentSettingsModel>> logger,
            IOptionsMonitor<AgentSettingsModel> optionsMonitor,
            AnypointMqDataCollector sourceService,
            System.Threading.Channels.ChannelWriter<LogUnionType> channelWriter)
        : base(logger, optionsMonitor, sourceService, channelWriter)
    {
    }

    /// <summary>
    /// Converts the Logging section's IntervalInSeconds to a TimeSpan: for example, 30 gives 30
    /// seconds and 0 gives TimeSpan.Zero.
    /// </summary>
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        return TimeSpan.FromSeconds(agentSettingsModel.Logging.IntervalInSeconds);
    }
}
